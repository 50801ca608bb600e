namespace ElbeVio.Pos.Core.Contract;

using System.Collections.Generic;

/// <summary>Línea de ticket para el historial y el reimpreso del ticket. Es la misma
/// proyección nombre+precio que OrderTicket.Lines pero con los modificadores. Las líneas
/// con precio 0 son válidas y deben mostrarse.</summary>
public sealed record HistoryOrderLine
{
    /// <summary>Id de la línea dentro de su ticket.</summary>
    public required string Id { get; init; }
    /// <summary>Id del producto vendido; null en líneas manuales.</summary>
    public string? ProductId { get; init; }
    /// <summary>Nombre del producto, tal como se persistió en la línea.</summary>
    public required string Name { get; init; }
    /// <summary>Unidades vendidas.</summary>
    public int Quantity { get; init; }
    /// <summary>Precio unitario en céntimos; 0 en líneas sin importe unitario.</summary>
    public long UnitPriceCents { get; init; }
    /// <summary>Modificadores aplicados, con su nombre y precio persistidos en la línea.</summary>
    public IReadOnlyList<HistoryOrderModifier> Modifiers { get; init; } = [];
    /// <summary>Total de la línea en céntimos.</summary>
    public long TotalCents { get; init; }
    /// <summary>Notas de la línea.</summary>
    public string? Notes { get; init; }
    /// <summary>Cantidad de esta línea ya devuelta. 0 = ninguna devolución.</summary>
    public int RefundedQuantity { get; init; }

    /// <summary>true cuando la devolución total cubre toda la cantidad vendida.</summary>
    public bool IsFullyRefunded => Quantity > 0 && RefundedQuantity >= Quantity;

    /// <summary>true cuando hay devolución pero no cubre toda la cantidad.</summary>
    public bool IsPartiallyRefunded => RefundedQuantity > 0 && RefundedQuantity < Quantity;
}
