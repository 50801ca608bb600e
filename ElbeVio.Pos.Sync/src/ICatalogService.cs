using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Sync;

/// <summary>
/// Resolves the site's product catalog for the sell screens (tiles + prices): the locally cached
/// <c>catalog.json</c> first, refreshed from the server when the ETag changes (so a price pushed
/// from central <c>Product</c> reaches the till on the next fetch). Self-bootstrapping — the POS
/// runs with no SSIS bcp step.
/// </summary>
public interface ICatalogService
{
    /// <summary>The best available catalog: local cache if present, else the bundled seed asset,
    /// else an empty catalog. Never throws on a missing/corrupt cache.</summary>
    Task<CatalogResponse> GetLocalAsync(CancellationToken ct = default);

    /// <summary>Fetches the server catalog (<b>fresh</b>) and swaps the cache +
    /// raises <see cref="CatalogChanged"/> when its ETag moved. Also applies the site's
    /// pay-before-kitchen flag to the persisted <c>app_settings</c>. Returns false when never
    /// paired (401). Best-effort: a transport failure throws so the caller can decide.</summary>
    Task<bool> RefreshAsync(CancellationToken ct = default);

    /// <summary>
    /// Raised only after a refresh replaced the cached catalog. An unchanged ETag raises nothing.
    /// </summary>
    event EventHandler? CatalogChanged;
}
