/*
 * Builds and sends one heartbeat, then acts on the reply. SendAsync collects outbox counts and
 * pushes them into the shared SyncState. It also gathers the last invoice, printer health and
 * clock offset, and posts them. It keeps the response, compares the server catalog etag with the
 * one in SyncState, and handles the server commands. A `revoked` command ends the call right
 * there. Otherwise it signals CatalogService to refresh or marks the catalog as checked,
 * optionally compares invoice numbering, and warns about an outdated app version. Printer health
 * and numbering resume are looked up from the service provider on each call, not injected.
 */
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Data.Sales;
using ElbeVio.Pos.Data.Storage;
using ElbeVio.Pos.Sync.Http;
using ElbeVio.Pos.Sync.Internal;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace ElbeVio.Pos.Sync.Services;

// Heartbeat: version, pendientes, última factura, impresora y desfase de reloj. Respuesta con
// `commands` (resync_catalog, revoked, logout), catalog_etag y `min_app_version`.
public sealed partial class HeartbeatService
{
    private readonly IPosApiClient _api;
    private readonly ISalesStore _salesStore;
    private readonly IOutboxStatus _counts;
    private readonly SyncState _state;
    private readonly CatalogService _catalog;
    private readonly PosSyncOptions _options;
    private readonly IServiceProvider _services;
    private readonly ILogger<HeartbeatService> _logger;
    /// <summary>
    /// Last minimum version already warned about, kept only in memory on this instance, so the
    /// outdated warning is not repeated on every heartbeat.
    /// </summary>
    private string? _warnedMinVersion;

    // IPrinterHealth e INumberingResume son opcionales y se resuelven en tiempo de uso.
    internal HeartbeatService(
        IPosApiClient api,
        ISalesStore salesStore,
        IOutboxStatus counts,
        SyncState state,
        CatalogService catalog,
        PosSyncOptions options,
        IServiceProvider services,
        ILogger<HeartbeatService> logger)
    {
        _api = api;
        _salesStore = salesStore;
        _counts = counts;
        _state = state;
        _catalog = catalog;
        _options = options;
        _services = services;
        _logger = logger;
    }

    /// <summary>Versiones minimas/recomendadas del cliente (opcional).</summary>
    public ClientVersionPolicy? Versions { get; init; }

    /// <summary>Ultima respuesta recibida.</summary>
    public HeartbeatResponse? LastResponse { get; private set; }

    public async Task<HeartbeatResponse> SendAsync(CancellationToken ct = default)
    {
        var pending = await _counts.GetCountsAsync(ct).ConfigureAwait(false);
        // Counts reach SyncState before the network call, so they are updated even when the
        // heartbeat request itself fails.
        _state.SetCounts(pending.PendingSales, pending.PendingCash, pending.RejectedSales, pending.RejectedCash);

        var lastInvoice = await _salesStore.GetLastInvoiceAsync(ct).ConfigureAwait(false);
        var (printerOk, printerMessage) = ReadPrinter();

        // Clock offset is clamped to the int range before it is sent: an offset of 3,000,000,000
        // ms goes out as 2147483647. It is null when no offset is known.
        var request = new HeartbeatRequest
        {
            AppVersion = AppInfo.Version(_options),
            Pending = new HeartbeatPending { Sales = pending.PendingSales, Cash = pending.PendingCash },
            LastInvoice = lastInvoice,
            Printer = new HeartbeatPrinter { Ok = printerOk, Message = printerMessage },
            ClockOffsetMs = _state.Current.ClockOffset is { } offs
                ? (long?)Math.Clamp(offs.TotalMilliseconds, int.MinValue, int.MaxValue)
                : null,
        };

        var response = await _api.HeartbeatAsync(request, ct).ConfigureAwait(false);
        LastResponse = response;

        // Un cambio de etag del servidor obliga a refrescar el catálogo aunque
        // ningún comando lo pida.
        var resyncCatalog = !string.Equals(
            response.CatalogEtag, _state.Current.CatalogETag, StringComparison.Ordinal);

        // Comandos del servidor; `revoked` desvincula y corta el procesamiento.
        foreach (var raw in response.Commands)
        {
            switch (raw)
            {
                case "resync_catalog":
                    resyncCatalog = true;
                    break;
                case "revoked":
                    // Returning here skips the remaining commands, the catalog refresh, the
                    // numbering comparison and the version check; LastResponse is already set.
                    await _state.ReportRevokedAsync(ct).ConfigureAwait(false);
                    return response; // ya desvinculado
                // `logout` is only logged here, the same as any unrecognised command.
                case "logout":
                    LogCommand(_logger, raw);
                    break;
                default:
                    LogCommand(_logger, raw);
                    break;
            }
        }

        // The etag comparison is ordinal, so a null local etag against a server etag requests a
        // refresh. When both are null, nothing happens, because the else branch also needs a local
        // etag.
        if (resyncCatalog)
        {
            // This only sets the refresh signal; the download runs wherever RefreshAsync consumes
            // it, not inside this call.
            _catalog.RequestRefresh();
        }
        else if (_state.Current.CatalogETag is not null)
        {
            // Etag coincidente: el catalogo local esta al dia.
            _state.MarkCatalogChecked();
        }

        // Si el servidor envia `resume` y hay INumberingResume registrado, se compara la
        // numeracion local con la del servidor.
        if (response.Resume is { } resume
            && _services.GetService<INumberingResume>() is { } numberingResume)
        {
            // Comparison failures are logged as warnings and do not fail the heartbeat, but
            // cancellation still propagates.
            try
            {
                var detail = await numberingResume
                    .DetectServerAheadAsync(resume, ct)
                    .ConfigureAwait(false);

                if (detail is not null)
                {
                    LogServerAhead(_logger, detail);
                }
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                LogResumeFailed(_logger, ex);
            }
        }

        // MinClientVersion takes precedence; MinAppVersion is used when it is null, empty or
        // whitespace.
        var minVersion = string.IsNullOrWhiteSpace(response.MinClientVersion) ? response.MinAppVersion : response.MinClientVersion;
        Versions?.Observe(minVersion, response.LatestClientVersion);
        // Warns once per distinct minimum. A minimum of "2.0" warns on the first heartbeat, stays
        // silent while "2.0" repeats, and warns again when the minimum becomes "2.1".
        if (IsOlder(request.AppVersion, minVersion) && _warnedMinVersion != minVersion)
        {
            _warnedMinVersion = minVersion;
            LogOutdated(_logger, request.AppVersion, minVersion);
        }

        return response;
    }

    private (bool ok, string? message) ReadPrinter()
    {
        // Resolved from the provider on each call; when it is absent, the printer is reported as
        // ok.
        var health = _services.GetService<IPrinterHealth>();
        if (health is null)
        {
            // Sin IPrinterHealth registrado: reportar "OK" por defecto.
            return (true, null);
        }

        try
        {
            var (ok, message) = health.Current;
            // Messages are cut to their first 500 characters, so a 600-character message is sent
            // as 500.
            return (ok, message is { Length: > 500 } ? message[..500] : message);
        }
        catch (Exception ex)
        {
            // A health probe that throws reports the printer as not ok, with the exception message
            // capped the same way.
            return (false, ex.Message is { Length: > 500 } m ? m[..500] : ex.Message);
        }
    }

    internal static bool IsOlder(string current, string minimum)
        => ClientVersionPolicy.IsOlder(current, minimum);

    [LoggerMessage(Level = LogLevel.Error, Message = "Emision bloqueada: {Detail}")]
    private static partial void LogServerAhead(ILogger logger, string detail);

    [LoggerMessage(Level = LogLevel.Warning, Message = "No se pudo comparar la numeracion con la del servidor")]
    private static partial void LogResumeFailed(ILogger logger, Exception ex);

    [LoggerMessage(Level = LogLevel.Information, Message = "Orden del heartbeat: {Command}")]
    private static partial void LogCommand(ILogger logger, string command);

    [LoggerMessage(Level = LogLevel.Warning, Message = "Version de la app {Current} inferior a la minima {Minimum}: operaciones online interactivas bloqueadas (la venta sigue)")]
    private static partial void LogOutdated(ILogger logger, string current, string minimum);
}
