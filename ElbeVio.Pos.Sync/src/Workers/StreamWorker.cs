/*
 * Keeps one server-sent-events connection open and sends its events on to the order, catalog and
 * sync-state services. Each loop pass creates a fresh CancellationTokenSource and publishes it in
 * _addressChanged, so OnAddressChanged cancels only the current connection. ListenAsync joins that
 * token, host shutdown and a silence timer into one connection token. Every end except shutdown is
 * absorbed, and the loop connects again, after the reconnect delay unless the address changed.
 */
using System.Text.Json;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Sync.Http;
using ElbeVio.Pos.Sync.Services;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ElbeVio.Pos.Sync.Workers;

/// <summary>
/// Escucha el canal SSE del servidor (<c>GET stream</c>) y convierte cada evento en su accion:
/// orders_changed avisa a los pedidos, catalog_changed pide el catalogo, device_revoked revoca el
/// equipo y ping mide el reloj. Un silencio mayor que <see cref="PosSyncOptions.StreamPingTimeout"/>
/// corta la conexion; tras un corte se reconecta pasado <see cref="PosSyncOptions.StreamReconnectDelay"/>,
/// y al instante si cambia la direccion del servidor.
/// </summary>
public sealed partial class StreamWorker : BackgroundService
{
    private readonly IPosApiClient _api;
    private readonly SyncEngine _engine;
    private readonly SyncState _state;
    private readonly CatalogService _catalog;
    private readonly ServerOrdersService _orders;
    private readonly PosSyncOptions _options;
    private readonly IServerEndpointProvider _endpoint;
    private readonly TimeProvider _clock;
    private readonly ILogger<StreamWorker> _logger;

    /// <summary>Cancelled when the server address changes, which drops the open connection.</summary>
    private CancellationTokenSource? _addressChanged;

    internal StreamWorker(IPosApiClient api, SyncEngine engine, SyncState state, CatalogService catalog,
        ServerOrdersService orders, PosSyncOptions options, IServerEndpointProvider endpoint,
        TimeProvider clock, ILogger<StreamWorker> logger)
    {
        _api = api;
        _engine = engine;
        _state = state;
        _catalog = catalog;
        _orders = orders;
        _options = options;
        _endpoint = endpoint;
        _clock = clock;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        await _engine.WaitStartedAsync(stoppingToken).ConfigureAwait(false);
        // Subscribed only once the engine has started, and removed in the finally block, so the
        // handler never outlives the loop.
        _endpoint.Changed += OnAddressChanged;
        try
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                // A new source for each pass, disposed when the pass ends, so a cancel from an
                // earlier address change never carries into the next connection.
                using var addressChanged = new CancellationTokenSource();
                // Volatile.Write pairs with the Volatile.Read in OnAddressChanged, which runs on
                // whatever thread raises Changed.
                Volatile.Write(ref _addressChanged, addressChanged);
                // When the server cannot be reached, the pass skips listening and only waits
                // before checking again.
                if (_state.CanTalkToServer)
                {
                    await ListenAsync(addressChanged.Token, stoppingToken).ConfigureAwait(false);
                }

                // A new address reconnects at once; any other end waits the reconnect delay.
                if (!addressChanged.IsCancellationRequested)
                {
                    try
                    {
                        // An address change cancels the delay, the empty catch absorbs it, and the
                        // loop reconnects at once; shutdown cancels through WaitAsync, which is
                        // rethrown and ends the worker.
                        await Task.Delay(_options.StreamReconnectDelay, _clock, addressChanged.Token).WaitAsync(stoppingToken).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException) when (!stoppingToken.IsCancellationRequested)
                    {
                    }
                }
            }
        }
        finally
        {
            _endpoint.Changed -= OnAddressChanged;
        }
    }

    private async Task ListenAsync(CancellationToken addressChanged, CancellationToken stoppingToken)
    {
        // If no event arrives within StreamPingTimeout, measured on the injected TimeProvider,
        // this source fires; shutdown, an address change or silence each cancel the linked
        // connection token.
        using var silence = new CancellationTokenSource(_options.StreamPingTimeout, _clock);
        using var connection = CancellationTokenSource.CreateLinkedTokenSource(stoppingToken, addressChanged, silence.Token);
        try
        {
            using var response = await _api.OpenStreamAsync(connection.Token).ConfigureAwait(false);
            await using var body = await response.Content.ReadAsStreamAsync(connection.Token).ConfigureAwait(false);
            LogConnected(_logger);
            // When the server closes the stream, this loop ends normally and ListenAsync returns
            // without logging; the caller then waits the reconnect delay.
            await foreach (var e in SseReader.ReadEventsAsync(body, connection.Token).ConfigureAwait(false))
            {
                // Every event proves the connection alive and restarts the silence bound.
                silence.CancelAfter(_options.StreamPingTimeout);
                // Handlers get only stoppingToken, so silence or an address change does not
                // interrupt an event already being handled.
                await HandleAsync(e, stoppingToken).ConfigureAwait(false);
                // After device_revoked, or any other state that forbids talking to the server, the
                // connection is left at once instead of reading more events.
                if (!_state.CanTalkToServer) return;
            }
        }
        catch (OperationCanceledException) when (!stoppingToken.IsCancellationRequested)
        {
            // Shutdown cancellations propagate; of the remaining ones, only silence is logged,
            // since an address change is an expected end.
            if (silence.IsCancellationRequested) LogSilent(_logger);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Any other exception ends this connection and is logged; exceptions thrown out of
            // HandleAsync also land here.
            LogDropped(_logger, ex.Message);
        }
    }

    private async Task HandleAsync(SseEvent e, CancellationToken ct)
    {
        try
        {
            switch (e.Name)
            {
                case PosStreamEvents.OrdersChanged:
                    // Empty data yields a null payload, and orders are still marked as changed.
                    var orders = e.Data.Length > 0 ? PosJson.Deserialize<OrdersChangedPayload>(e.Data) : null;
                    _orders.RaiseOrdersChanged();
                    // The handoff signal is raised after the general change, and only when the
                    // payload reason matches.
                    if (orders?.Reason == PosStreamReasons.WhatsappHandoff) _orders.RaiseWhatsappHandoff();
                    break;
                case PosStreamEvents.CatalogChanged:
                    // Empty data leaves catalog null, and the check below then requests a
                    // download.
                    var catalog = e.Data.Length > 0 ? PosJson.Deserialize<CatalogChangedPayload>(e.Data) : null;
                    // An event naming the ETag already held needs no download.
                    if (catalog?.Etag is null || catalog.Etag != _state.Current.CatalogETag) _catalog.RequestRefresh();
                    break;
                case PosStreamEvents.DeviceRevoked:
                    await _state.ReportRevokedAsync(ct).ConfigureAwait(false);
                    break;
                case PosStreamEvents.Ping:
                    // Unlike the order and catalog events, ping data is deserialized without first
                    // checking that it is empty.
                    var ping = PosJson.Deserialize<PingPayload>(e.Data);
                    var now = _clock.GetUtcNow();
                    // The same instant is passed for both local-time arguments, taken right after
                    // the payload is read.
                    _state.ObserveServerTime(ping.ServerTime, now, now);
                    break;
            }
        }
        catch (JsonException ex)
        {
            // Only JSON errors are caught here, so a failure from ReportRevokedAsync drops the
            // connection in ListenAsync instead.
            LogBadEvent(_logger, e.Name, ex.Message);
        }
    }

    private void OnAddressChanged(object? sender, EventArgs e)
    {
        // The source may already be disposed by the loop's using between passes, so
        // ObjectDisposedException is ignored; before the first pass the field is null and nothing
        // is cancelled.
        try { Volatile.Read(ref _addressChanged)?.Cancel(); }
        catch (ObjectDisposedException) { }
    }

    [LoggerMessage(Level = LogLevel.Information, Message = "Canal de avisos del servidor conectado")]
    private static partial void LogConnected(ILogger logger);

    [LoggerMessage(Level = LogLevel.Information, Message = "Canal de avisos sin actividad: se reconecta")]
    private static partial void LogSilent(ILogger logger);

    [LoggerMessage(Level = LogLevel.Information, Message = "Canal de avisos cortado: {Message}")]
    private static partial void LogDropped(ILogger logger, string message);

    [LoggerMessage(Level = LogLevel.Warning, Message = "Evento {Event} ilegible: {Message}")]
    private static partial void LogBadEvent(ILogger logger, string @event, string message);
}
