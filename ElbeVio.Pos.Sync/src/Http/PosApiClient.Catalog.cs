using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Sync.Http;

/// <summary>Typed result from HTTP catalog fetch with ETag support.</summary>
public sealed record CatalogFetchResult(bool NotModified, string? ETag, string? Json);

/// <summary>Typed result from HTTP stock fetch with ETag support.</summary>
public sealed record StockFetchResult(bool NotModified, string? ETag, string? Json, ProductStockResponse? Stock);
