/*
 * Sends a heartbeat in a timed loop until the host stops. The loop begins only after the sync
 * engine reports that it has started. On each pass it checks SyncState, and a till that cannot
 * talk to the server skips the send but keeps the same rhythm. A failed send is only logged.
 */
using ElbeVio.Pos.Sync.Services;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ElbeVio.Pos.Sync.Workers;

/// <summary>
/// Envia el heartbeat nada mas arrancar el motor y luego cada
/// <see cref="PosSyncOptions.HeartbeatInterval"/>, mientras el equipo pueda hablar con el servidor.
/// </summary>
public sealed partial class HeartbeatWorker : BackgroundService
{
    private readonly SyncEngine _engine;
    private readonly HeartbeatService _heartbeat;
    private readonly SyncState _state;
    private readonly PosSyncOptions _options;
    private readonly ILogger<HeartbeatWorker> _logger;

    internal HeartbeatWorker(SyncEngine engine, HeartbeatService heartbeat, SyncState state,
        PosSyncOptions options, ILogger<HeartbeatWorker> logger)
    {
        _engine = engine;
        _heartbeat = heartbeat;
        _state = state;
        _options = options;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Nothing is sent before the engine has started; a shutdown during this wait ends the
        // worker through cancellation.
        await _engine.WaitStartedAsync(stoppingToken).ConfigureAwait(false);
        while (!stoppingToken.IsCancellationRequested)
        {
            if (_state.CanTalkToServer)
            {
                // Cancellation is left to propagate so a shutdown ends the loop; any other failure
                // is logged and retried on the next pass.
                try { await _heartbeat.SendAsync(stoppingToken).ConfigureAwait(false); }
                catch (Exception ex) when (ex is not OperationCanceledException) { LogFailed(_logger, ex.Message); }
            }

            // The delay starts after the send finishes, so sends are spaced by the interval plus
            // however long the send took.
            await Task.Delay(_options.HeartbeatInterval, stoppingToken).ConfigureAwait(false);
        }
    }

    [LoggerMessage(Level = LogLevel.Information, Message = "Heartbeat sin respuesta: {Message}")]
    private static partial void LogFailed(ILogger logger, string message);
}
