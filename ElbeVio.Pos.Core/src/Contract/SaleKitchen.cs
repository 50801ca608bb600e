namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Kitchen payload recorded on a paid sale.
/// </summary>
public sealed record SaleKitchen
{
    /// <summary>
    /// Whether the sale is sent to the kitchen.
    /// </summary>
    public required bool Send { get; init; }
}
