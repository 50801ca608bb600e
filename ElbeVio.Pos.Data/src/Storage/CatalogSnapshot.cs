using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Data.Storage;

/// <summary>
/// Catálogo operable en local. El JSON es lo que devolvió la API sin tocar,
/// para reservarlo byte a byte y reenviarlo con If-None-Match.
/// </summary>
public sealed record CatalogSnapshot(string ETag, string Json, DateTimeOffset FetchedAt)
{
    /// <summary>
    /// Parsed lazily and cached; Json never changes, so the cache stays valid.
    /// </summary>
    private CatalogResponse? _parsed;

    public CatalogResponse Catalog => _parsed ??= PosJson.Deserialize<CatalogResponse>(Json);
}
