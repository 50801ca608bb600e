namespace ElbeVio.Pos.Core.Sales;

/// <summary>
/// Stock classification for a product on <see cref="PresaleProductResponse.Stock"/>.
/// <see cref="Untracked"/> is returned when the product's own stock tracking is off
/// (EARS-016's "stock tracking off → allow" case).
/// </summary>
public enum StockLevel
{
    /// <summary>
    /// Untracked means the product has tracking off, so the sale is allowed.
    /// </summary>
    Untracked,
    Ok,
    Low,
    Out,
}
