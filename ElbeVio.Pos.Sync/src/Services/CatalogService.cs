using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Data.Storage;
using ElbeVio.Pos.Sync.Http;
using ElbeVio.Pos.Sync.Internal;
using Microsoft.Extensions.Logging;

namespace ElbeVio.Pos.Sync.Services;

// Refresca el catalogo via GET /catalog?etag (TZ 9.12). Lo usa HeartbeatService
// (resync_catalog / divergencia de etag).
public sealed partial class CatalogService : ICatalogService, IDisposable
{
    /// <summary>
    /// Refreshes run one at a time through _refreshLock, and RefreshRequested only signals that one
    /// is wanted, so repeated requests before the signal is consumed do not each start a download.
    /// </summary>
    private readonly IPosApiClient _api;
    private readonly ICatalogStore _store;
    private readonly SyncState _state;
    private readonly ILogger<CatalogService> _logger;
    private readonly SemaphoreSlim _refreshLock = new(1, 1);
    internal AsyncSignal RefreshRequested { get; } = new();

    public CatalogService(IPosApiClient api, ICatalogStore store, SyncState state, ILogger<CatalogService> logger)
    {
        _api = api;
        _store = store;
        _state = state;
        _logger = logger;

        // Al emparejar el terminal se pide un refresco del catalogo.
        _state.Paired += (_, _) => RequestRefresh();
    }

    /// <summary>Se dispara tras refrescar correctamente el catalogo.</summary>
    public event EventHandler? CatalogChanged;

    /// <summary>
    /// This only sets the signal and never downloads, so it can run from the Paired event or from a
    /// heartbeat without waiting on the network.
    /// </summary>
    public void RequestRefresh() => RefreshRequested.Set();

    /// <summary>Catalogo local actual; null si nunca se sincronizo.</summary>
    public async Task<CatalogResponse?> GetLocalAsync(CancellationToken ct = default)
    {
        var snapshot = await _store.GetAsync(ct).ConfigureAwait(false);
        return snapshot?.Catalog;
    }

    /// <summary>Inicializa el etag en memoria desde el almacenamiento local.</summary>
    public async Task LoadLocalETagAsync(CancellationToken ct = default)
    {
        var snapshot = await _store.GetAsync(ct).ConfigureAwait(false);
        _state.SetCatalogETag(snapshot?.ETag);
    }

    /// <summary>GET de catalogo condicional. Devuelve true si el catalogo cambio
    /// (se descargo y persistio); false si el servidor confirmo 304.</summary>
    public async Task<bool> RefreshAsync(CancellationToken ct = default)
    {
        // The lock is taken before the stored etag is read, so two overlapping refreshes cannot
        // both download and save against the same old etag.
        await _refreshLock.WaitAsync(ct).ConfigureAwait(false);
        bool changed;
        try
        {
            var snapshot = await _store.GetAsync(ct).ConfigureAwait(false);
            // The stored etag is sent as the condition, so a terminal with no snapshot always gets
            // a full download.
            var result = await _api.GetCatalogAsync(snapshot?.ETag, ct).ConfigureAwait(false);

            if (result.NotModified)
            {
                // On 304 the stored etag is kept and the server one is used only when nothing was
                // stored, so the in-memory etag lines up with the heartbeat's catalog_etag
                // comparison.
                _state.SetCatalogETag(snapshot?.ETag ?? result.ETag);
                _state.MarkCatalogChecked();
                return false;
            }

            // La persistencia corre sin CancellationToken: aun si la llamada se aborta justo
            // aqui, el catalogo ya descargado se guarda.
            await _store.SaveAsync(result.ETag, result.Json, CancellationToken.None).ConfigureAwait(false);
            // The in-memory etag moves only after the save has finished, so a failed save leaves
            // the old etag in place and the next heartbeat asks for another refresh.
            _state.SetCatalogETag(result.ETag);
            _state.MarkCatalogChecked();
            changed = true;
            LogCatalogUpdated(_logger, result.ETag);
        }
        finally
        {
            _refreshLock.Release();
        }

        // Fuera del semaforo: un suscriptor lento o que falle no debe bloquear el siguiente refresh
        // ni escapar de RefreshAsync.
        if (changed)
        {
            try { CatalogChanged?.Invoke(this, EventArgs.Empty); }
            catch (Exception ex) { LogSubscriberFailed(_logger, ex); }
        }

        // Returns false without raising CatalogChanged when the server answered 304.
        return changed;
    }

    public void Dispose()
    {
        _refreshLock.Dispose();
        RefreshRequested.Dispose();
    }

    // Source generators [LoggerMessage] (CA1848/CA1873): el check de enabled va dentro del método
    // generado, así no se llama a logger.IsEnabled(...) desde aquí.
    [LoggerMessage(Level = LogLevel.Information, Message = "Catalogo actualizado ({ETag})")]
    private static partial void LogCatalogUpdated(ILogger logger, string etag);

    [LoggerMessage(Level = LogLevel.Error, Message = "Un suscriptor de CatalogChanged lanzo una excepcion")]
    private static partial void LogSubscriberFailed(ILogger logger, Exception ex);
}
