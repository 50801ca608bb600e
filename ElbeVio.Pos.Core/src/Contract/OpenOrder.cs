namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Orden abierta en la BD (pfor_pag=0).
/// </summary>
public sealed record OpenOrder
{
    public required string Id { get; init; }
    /// <summary>
    /// The display number is separate from Id; a record can be built with any int, including zero
    /// or negative values.
    /// </summary>
    public required int OrderNumber { get; init; }
    /// <summary>
    /// Required and kept as an opaque string; the record gives it no format or ordering, so compare
    /// it only for equality.
    /// </summary>
    public required string Version { get; init; }
    /// <summary>
    /// Free-form string rather than an enum, so unknown order types pass through unchanged.
    /// </summary>
    public required string Type { get; init; }
    /// <summary>web | scan | tpv. Origen de la orden (método de entrada).</summary>
    public string? Source { get; init; }
    /// <summary>
    /// Also a plain string, and independent of IsOpen, IsPaid and BoardStage; nothing here keeps
    /// them consistent.
    /// </summary>
    public required string Status { get; init; }
    /// <summary>El TPV no expone id de mesa; null salvo que el cliente lo envíe.</summary>
    public string? TableId { get; init; }

    /// <summary>Nombre de la mesa para priorizar "Mesa N".</summary>
    public string? TableName { get; init; }

    public string? CustomerName { get; init; }
    /// <summary>Notas de la orden.</summary>
    public string? Notes { get; init; }
    /// <summary>
    /// DateTimeOffset keeps the original offset, so two equal instants from different zones compare
    /// equal but print differently.
    /// </summary>
    public required DateTimeOffset CreatedAt { get; init; }
    /// <summary>
    /// Defaults to an empty list, so an order built without lines reports zero lines rather than
    /// null; the same holds for Rounds, PendingCourses and StatusActions.
    /// </summary>
    public IReadOnlyList<OpenOrderLine> Lines { get; init; } = Array.Empty<OpenOrderLine>();

    /// <summary>Subtotal antes de descuentos y recargos, en céntimos.</summary>
    public long SubtotalCents { get; init; }
    /// <summary>Descuento aplicado, en céntimos.</summary>
    public long DiscountCents { get; init; }
    /// <summary>Recargo por entrega, en céntimos.</summary>
    public long DeliveryFeeCents { get; init; }
    /// <summary>Propina, en céntimos.</summary>
    public long TipCents { get; init; }
    /// <summary>Total de la orden, en céntimos.</summary>
    public long TotalCents { get; init; }
    /// <summary>Ya cobrado (pagada/pagada en parte), en céntimos.</summary>
    public long PaidCents { get; init; }

    /// <summary>Estado de orden abierta (pfor_pag=0).</summary>
    public bool IsOpen { get; init; } = true;
    /// <summary>Comensales.</summary>
    public int? Guests { get; init; }
    /// <summary>Cliente pidió la cuenta.</summary>
    public DateTimeOffset? RequestedBillAt { get; init; }
    /// <summary>En rotación de cocina.</summary>
    public DateTimeOffset? KitchenAt { get; init; }
    /// <summary>Código estructurado (success, failure, pending, …) que el cliente emite al hacer send-to-kitchen. Solo se expone si el cliente lo incluyó; null si no.</summary>
    public string? KitchenStatus { get; init; }
    /// <summary>
    /// Only a reference; CustomerName, CustomerPhone and CustomerEmail are set separately and may
    /// be present without it.
    /// </summary>
    public string? CustomerId { get; init; }
    /// <summary>Camarero/TPV que abrió la orden (payload.user_id).</summary>
    public string? TpvUserId { get; init; }
    /// <summary>Nombre del camarero, resuelto contra los usuarios del TPV.</summary>
    public string? TpvUserName { get; init; }

    /// <summary>Tandas enviadas a cocina.</summary>
    public IReadOnlyList<OpenOrderRound> Rounds { get; init; } = Array.Empty<OpenOrderRound>();

    /// <summary>Tiempos (cursos) ENVIADOS pendientes de servir con orden dependiente activa (comanda de extras/correcciones por curso).</summary>
    public IReadOnlyList<int> PendingCourses { get; init; } = Array.Empty<int>();

    /// <summary>Fase de orden que el Y3000 pide para la zona operativa (tags order_steps): kitchen → served → paid.</summary>
    public string? BoardStage { get; init; }

    /// <summary>Acciones que Y permite lanzar para esta orden (valores de actionDescription). Solo enviar-a-cocina cuando hay líneas pendientes.</summary>
    public IReadOnlyList<string> StatusActions { get; init; } = Array.Empty<string>();

    /// <summary>Todo lo cobrado: PaidCents = TotalCents (precio de cocina). No depende de cómo se cobró (tarjeta, efectivo, cover/comped, o TPV).</summary>
    public bool IsPaid { get; init; }

    /// <summary>Teléfono del cliente (customer.information). Domicilio solo en orden delivery.</summary>
    public string? CustomerPhone { get; init; }
    /// <summary>
    /// Flat copy of the address alongside the structured Delivery; this record sets the two
    /// independently.
    /// </summary>
    public string? DeliveryAddress { get; init; }
    public string? DeliveryNotes { get; init; }
    /// <summary>Descuento % declarado por el cliente; el Y lo remite para que el TPV lo aplique.</summary>
    public double? DiscountPercent { get; init; }
    /// <summary>Email del cliente (customer.extra_info.email); remitido al TPV para la ficha asociada.</summary>
    public string? CustomerEmail { get; init; }
    /// <summary>Detalle estructurado de entrega (null fuera de delivery/takeaway con datos).</summary>
    public OpenOrderDelivery? Delivery { get; init; }
}
