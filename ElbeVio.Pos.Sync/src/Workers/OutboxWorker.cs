using ElbeVio.Pos.Sync.Services;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ElbeVio.Pos.Sync.Workers;

/// <summary>
/// Sube la outbox (caja y luego ventas) en segundo plano: espera a que el motor arranque y luego
/// empuja cada vez que algo lo despierta (arranque, reconexion, emparejado, cobro sin confirmar) o
/// cada <see cref="PosSyncOptions.OutboxPollInterval"/>.
/// </summary>
public sealed partial class OutboxWorker : BackgroundService
{
    private readonly SyncEngine _engine;
    private readonly SyncState _state;
    private readonly PosSyncOptions _options;
    private readonly ILogger<OutboxWorker> _logger;

    internal OutboxWorker(SyncEngine engine, SyncState state, PosSyncOptions options, ILogger<OutboxWorker> logger)
    {
        _engine = engine;
        _state = state;
        _options = options;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        await _engine.WaitStartedAsync(stoppingToken).ConfigureAwait(false);
        while (!stoppingToken.IsCancellationRequested)
        {
            // A revoked or unpaired till has nothing it may upload until it is paired again.
            if (_state.CanTalkToServer)
            {
                try { await _engine.PushAllAsync(stoppingToken).ConfigureAwait(false); }
                catch (Exception ex) when (ex is not OperationCanceledException) { LogPassFailed(_logger, ex); }
            }

            await _engine.Wake.WaitAsync(_options.OutboxPollInterval, stoppingToken).ConfigureAwait(false);
        }
    }

    [LoggerMessage(Level = LogLevel.Warning, Message = "Fallo una pasada de la outbox")]
    private static partial void LogPassFailed(ILogger logger, Exception ex);
}
