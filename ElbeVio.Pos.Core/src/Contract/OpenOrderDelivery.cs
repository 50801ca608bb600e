namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Detalle de entrega de una orden a domicilio. En el TPV FOOD/RTE se incrusta en las
/// notas libres de la orden con prefijos fijos; el agente lo estructura al ingerir. Solo
/// se informan los campos cuyo prefijo consta en el payload; el resto queda null.
/// </summary>
public sealed record OpenOrderDelivery
{
    /// <summary>
    /// Required even though the other delivery fields may stay null, so a Delivery object always
    /// carries an address.
    /// </summary>
    public required string Address { get; init; }
    public string? PostalCode { get; init; }
    public string? City { get; init; }
    public string? Province { get; init; }
    /// <summary>
    /// Separate from the order-level Notes and DeliveryNotes on OpenOrder.
    /// </summary>
    public string? Notes { get; init; }
}
