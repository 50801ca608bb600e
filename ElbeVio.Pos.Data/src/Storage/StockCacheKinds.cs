namespace ElbeVio.Pos.Data.Storage;

/// <summary>Tipos de cache de stock (fase 6A).</summary>
public static class StockCacheKinds
{
    /// <summary>
    /// Stored as kind keys, so renaming them orphans existing cache rows.
    /// </summary>
    public const string Products = "PRODUCTS";
    public const string LowStock = "LOW_STOCK";
}
