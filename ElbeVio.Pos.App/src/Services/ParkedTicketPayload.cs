using System.Text.Json;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Sales;

namespace ElbeVio.Pos.App.Services;

/// <summary>
/// Payload versionado de <c>PARKED_TICKET.PayloadJson</c> (ADR-0007).
/// Se lee tolerando claves de más y la ausencia de las añadidas en una versión
/// posterior.
/// </summary>
public sealed record ParkedTicketPayload
{
    /// <summary>Versión del payload recién escrita.</summary>
    public int Version { get; init; } = 3;

    /// <summary>
    /// Tipo del ticket aparcado. Los payloads que no llevan <c>orderType</c> se abren como
    /// consumo (<see cref="SaleOrderType.Table"/> por omisión).
    /// </summary>
    public SaleOrderType OrderType { get; init; } = SaleOrderType.Table;

    /// <summary>Descuento porcentual del ticket completo (v2); <c>null</c> = ninguno.</summary>
    public int? DiscountPercent { get; init; }

    /// <summary>Descuento fijo (en céntimos) del ticket completo (v2); 0 = ninguno.</summary>
    public long DiscountFixedCents { get; init; }

    /// <summary>Nombre del cliente asociado al ticket aparcado (v3).</summary>
    public string? CustomerName { get; init; }

    /// <summary>Id del cliente de ElbeVio opcional (v3).</summary>
    public string? CustomerId { get; init; }

    /// <summary>Telefono del cliente asociado (v3).</summary>
    public string? CustomerPhone { get; init; }

    /// <summary>Email del cliente asociado (v3).</summary>
    public string? CustomerEmail { get; init; }

    /// <summary>Nombre fiscal del cliente asociado (v3).</summary>
    public string? FiscalName { get; init; }

    /// <summary>NIF/CIF del cliente asociado (v3).</summary>
    public string? FiscalNif { get; init; }

    /// <summary>Direccion fiscal del cliente asociado (v3).</summary>
    public string? FiscalAddress { get; init; }

    /// <summary>
    /// Datos de entrega a domicilio/recoger (payload v3). Ausente en payloads
    /// v1/v2 y en tickets sin entrega.
    /// </summary>
    public DeliveryDetails? Delivery { get; init; }

    /// <summary>
    /// Cuándo se abrió el ticket aparcado: origen del tiempo en mesa cuando se vuelve a cargar la
    /// espera. Ausente en payloads antiguos.
    /// </summary>
    public DateTimeOffset? StartedAt { get; init; }

    /// <summary>Comensales de la cuenta aparcada: origen al re-reservar la mesa al retomar. Payloads antiguos → null.</summary>
    public int? Guests { get; init; }

    /// <summary>
    /// Defaults to empty, so a payload without lines reads as a ticket with no items instead of
    /// null.
    /// </summary>
    public IReadOnlyList<ParkedTicketLine> Lines { get; init; } = [];

    /// <summary>Cliente asociado al ticket aparcado, o <c>null</c> si no hay datos de cliente.</summary>
    public TicketCustomer? ToCustomer()
    {
        // Every customer and fiscal field is copied, so the customer attached on resume matches
        // the one parked.
        var customer = new TicketCustomer
        {
            CustomerId = CustomerId,
            Name = CustomerName,
            Phone = CustomerPhone,
            Email = CustomerEmail,
            FiscalName = FiscalName,
            FiscalNif = FiscalNif,
            FiscalAddress = FiscalAddress,
        };
        // Payloads written before version 3 carry none of these fields, so they resume with no
        // customer instead of an empty one.
        return customer.IsEmpty ? null : customer;
    }
}

/// <summary>Línea aparcada con sus modificadores seleccionados.</summary>
public sealed record ParkedTicketLine
{
    /// <summary>
    /// Nullable so that lines with no catalogue product can still be parked.
    /// </summary>
    public string? ProductId { get; init; }

    public required string Name { get; init; }

    /// <summary>
    /// Prices are whole cents, so the line total is UnitPriceCents times Quantity; for example, 250
    /// times 3 gives 750.
    /// </summary>
    public required long UnitPriceCents { get; init; }

    public required double TaxRate { get; init; }

    public required int Quantity { get; init; }

    public string? Notes { get; init; }
    /// <summary>
    /// Saved with the line so a resumed ticket is sent to the same kitchen display routing as
    /// before.
    /// </summary>
    public string? KdsRouting { get; init; }

    /// <summary>Tiempo del menú de la línea; null = sin tiempo.</summary>
    public int? Course { get; init; }

    /// <summary>
    /// Defaults to empty, so a line parked without modifiers reads back with an empty list instead
    /// of null.
    /// </summary>
    public IReadOnlyList<ParkedTicketModifier> Modifiers { get; init; } = [];
}

/// <summary>Un modificador de una línea aparcada: id, nombre y precio.</summary>
public sealed record ParkedTicketModifier(string ModifierId, string Name, long PriceCents);
