using ElbeVio.Pos.Sync.Services;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ElbeVio.Pos.Sync.Workers;

/// <summary>
/// Carga el ETag del catalogo local al arrancar y descarga el catalogo cada vez que alguien lo
/// pide (emparejado, heartbeat con otro ETag, evento catalog_changed).
/// </summary>
public sealed partial class CatalogWorker : BackgroundService
{
    private readonly SyncEngine _engine;
    private readonly CatalogService _catalog;
    private readonly SyncState _state;
    private readonly ILogger<CatalogWorker> _logger;

    internal CatalogWorker(SyncEngine engine, CatalogService catalog, SyncState state, ILogger<CatalogWorker> logger)
    {
        _engine = engine;
        _catalog = catalog;
        _state = state;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        await _engine.WaitStartedAsync(stoppingToken).ConfigureAwait(false);
        await _catalog.LoadLocalETagAsync(stoppingToken).ConfigureAwait(false);
        while (!stoppingToken.IsCancellationRequested)
        {
            await _catalog.RefreshRequested.WaitAsync(Timeout.InfiniteTimeSpan, stoppingToken).ConfigureAwait(false);
            if (!_state.CanTalkToServer) continue;

            // A failed download is left to the next request: the next heartbeat still sees a
            // different ETag and asks again.
            try { await _catalog.RefreshAsync(stoppingToken).ConfigureAwait(false); }
            catch (Exception ex) when (ex is not OperationCanceledException) { LogFailed(_logger, ex.Message); }
        }
    }

    [LoggerMessage(Level = LogLevel.Warning, Message = "No se pudo actualizar el catalogo: {Message}")]
    private static partial void LogFailed(ILogger logger, string message);
}
