/*
 * Keeps the on-screen stock view filled. Once the engine has started, it loads the cached copy
 * from local storage, so the view has data without the network. It then pulls fresh stock from the
 * server every StockPollInterval while the server is reachable. An offline pass only waits.
 */
using ElbeVio.Pos.Sync.Services;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ElbeVio.Pos.Sync.Workers;

/// <summary>
/// Pinta el stock guardado al arrancar y lo refresca del servidor cada
/// <see cref="PosSyncOptions.StockPollInterval"/>. El stock es orientativo: un fallo solo se anota.
/// </summary>
public sealed partial class StockWorker : BackgroundService
{
    private readonly SyncEngine _engine;
    private readonly StockService _stock;
    private readonly SyncState _state;
    private readonly PosSyncOptions _options;
    private readonly ILogger<StockWorker> _logger;

    internal StockWorker(SyncEngine engine, StockService stock, SyncState state,
        PosSyncOptions options, ILogger<StockWorker> logger)
    {
        _engine = engine;
        _stock = stock;
        _state = state;
        _options = options;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        await _engine.WaitStartedAsync(stoppingToken).ConfigureAwait(false);
        // This call is outside the try below, so an exception here ends the worker before the loop
        // runs, instead of being logged.
        await _stock.LoadLocalAsync(stoppingToken).ConfigureAwait(false);
        while (!stoppingToken.IsCancellationRequested)
        {
            if (_state.CanTalkToServer)
            {
                // RefreshAsync returns at once if another pull, such as a debounced
                // RequestRefresh, holds its gate, so this pass may fetch nothing.
                try { await _stock.RefreshAsync(stoppingToken).ConfigureAwait(false); }
                catch (Exception ex) when (ex is not OperationCanceledException) { LogFailed(_logger, ex.Message); }
            }

            await Task.Delay(_options.StockPollInterval, stoppingToken).ConfigureAwait(false);
        }
    }

    [LoggerMessage(Level = LogLevel.Information, Message = "No se pudo leer el stock: {Message}")]
    private static partial void LogFailed(ILogger logger, string message);
}
