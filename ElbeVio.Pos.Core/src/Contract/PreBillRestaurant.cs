namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Restaurant header block of a pre-bill.
/// </summary>
public sealed record PreBillRestaurant
{
    public required string Name { get; init; }
    /// <summary>
    /// Optional fields; only Name is required for the header.
    /// </summary>
    public string? LegalName { get; init; }
    public string? Cif { get; init; }
    public string? Address { get; init; }
}
