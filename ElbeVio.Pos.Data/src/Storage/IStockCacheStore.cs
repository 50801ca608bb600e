namespace ElbeVio.Pos.Data.Storage;

/// <summary>Caches de stock del POS (cerrada fase 6A). Solo edge: sin blank.</summary>
public interface IStockCacheStore
{
    /// <summary>
    /// The kind takes one of StockCacheKinds; returns null when nothing is cached.
    /// </summary>
    Task<StockCacheEntry?> GetAsync(string kind, CancellationToken cancellationToken = default);
    Task SaveAsync(string kind, string etag, string json, DateTimeOffset serverTime, CancellationToken cancellationToken = default);
    /// <summary>
    /// Refreshes the server time without replacing the json or etag.
    /// </summary>
    Task TouchAsync(string kind, DateTimeOffset serverTime, CancellationToken cancellationToken = default);
}
