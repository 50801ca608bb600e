namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Optional customer linked to a sale (delivery, CRM, loyalty).
/// </summary>
public sealed record SaleCustomer
{
    /// <summary>
    /// Customer record id when linked to catalog <c>Customers</c>.
    /// </summary>
    public string? CustomerId { get; init; }

    /// <summary>
    /// Customer display name at checkout.
    /// </summary>
    public string? Name { get; init; }

    /// <summary>
    /// Contact phone, when captured.
    /// </summary>
    public string? Phone { get; init; }

    /// <summary>
    /// Delivery address, when captured.
    /// </summary>
    public string? Address { get; init; }

    /// <summary>
    /// Delivery instructions (gate, floor, driver notes).
    /// </summary>
    public string? DeliveryNotes { get; init; }
}
