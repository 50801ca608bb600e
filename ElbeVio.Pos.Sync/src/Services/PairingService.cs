/*
 * Pairs this machine with a server terminal and undoes that pairing locally. PairAsync validates
 * the six-digit code and checks the outbox of any stored device, refusing unless the caller forces
 * it. It then sends device details to the API, saves the response, and marks the shared SyncState
 * as paired. A catalog refresh follows, and a PosApiException from it only schedules a background
 * retry, so the pairing still succeeds. UnpairAsync delegates the local cleanup and then reports
 * the unpaired state.
 */
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Data.Storage;
using ElbeVio.Pos.Sync.Http;
using ElbeVio.Pos.Sync.Internal;

using Microsoft.Extensions.Logging;

using System.Text.RegularExpressions;

namespace ElbeVio.Pos.Sync.Services;

/// <summary>
/// Emparejamiento y desemparejamiento del equipo con un terminal del servidor.
/// </summary>
public sealed partial class PairingService : IPairingService
{
    private readonly IPosApiClient _api;
    private readonly IDeviceStore _devices;
    private readonly IDeviceUnpairing _unpairing;
    private readonly IOutboxStatus _outbox;
    private readonly IEventLog _log;
    private readonly CatalogService _catalog;
    private readonly SyncState _state;
    private readonly PosSyncOptions _options;
    private readonly ILogger<PairingService> _logger;

    public PairingService(
        IPosApiClient api, IDeviceStore devices, IDeviceUnpairing unpairing,
        IOutboxStatus outbox, IEventLog log, CatalogService catalog, SyncState state,
        PosSyncOptions options, ILogger<PairingService> logger)
    {
        _api = api;
        _devices = devices;
        _unpairing = unpairing;
        _outbox = outbox;
        _log = log;
        _catalog = catalog;
        _state = state;
        _options = options;
        _logger = logger;
    }

    /// <summary>
    /// Passes a new PairingOptions, so whether pending work blocks pairing depends on that type's
    /// default AllowPendingSync.
    /// </summary>
    public Task<PairResponse> PairAsync(string pairingCode, CancellationToken ct = default)
        => PairAsync(pairingCode, new PairingOptions(), ct);

    public async Task<PairResponse> PairAsync(
        string pairingCode, PairingOptions pairing, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(pairing);

        // A null code becomes empty and fails the digit check with VALIDATION_ERROR rather than
        // throwing on null. Surrounding whitespace is trimmed first, so " 123456 " is accepted.
        var code = pairingCode?.Trim() ?? string.Empty;
        if (!SixDigits().IsMatch(code))
            throw new PosApiException("VALIDATION_ERROR", "El código de emparejamiento tiene 6 cifras.", 400);

        // Runs before any server call, so a refusal leaves both the server and the local store
        // untouched.
        await EnsureNotStrandingPendingWorkAsync(pairing, ct).ConfigureAwait(false);

        var request = new PairRequest
        {
            PairingCode = code,
            Device = new DeviceInfo
            {
                Name = AppInfo.DeviceName(_options),
                Os = AppInfo.OsDescription(),
                AppVersion = AppInfo.Version(_options),
                MachineId = AppInfo.MachineId()
            }
        };

        var response = await _api.PairAsync(request, ct).ConfigureAwait(false);

        // El emparejamiento ya esta hecho en servidor. AQUI ya no se cancela nada.
        await _devices.SavePairingAsync(response, CancellationToken.None).ConfigureAwait(false);
        // State is reported only after the pairing has been saved.
        _state.ReportPaired();
        LogPaired(_logger, response.Terminal.Name, response.Terminal.SeriesCode);

        try
        {
            // Uses the caller's token. Only PosApiException is caught, so any other exception type
            // reaches the caller even though the pairing is already saved.
            await _catalog.RefreshAsync(ct).ConfigureAwait(false);
        }
        catch (PosApiException ex)
        {
            // El equipo ya queda emparejado; el catalogo se reintenta en segundo plano.
            LogCatalogDeferred(_logger, ex.Code);
            _catalog.RequestRefresh();
        }

        return response;
    }

    /// <summary>
    /// Emparejar con trabajo sin subir lo dejaria abandonado. Se rechaza y se ensena lo que
    /// hay pendiente, salvo que el emparejamiento se fuerce.
    /// </summary>
    private async Task EnsureNotStrandingPendingWorkAsync(
        PairingOptions pairing, CancellationToken ct)
    {
        // With no stored device there is nothing to strand, so the outbox is not queried and the
        // check passes.
        var previous = await _devices.GetAsync(ct).ConfigureAwait(false);

        var counts = previous is null
            ? null
            : await _outbox.GetCountsAsync(ct).ConfigureAwait(false);

        // Only the combined Pending count decides here. The sales and cash figures are used just
        // for the message and the log.
        if (counts is null || counts.Pending <= 0)
            return;

        // When forced, execution falls through to record who authorized it, and pairing continues.
        if (!pairing.AllowPendingSync)
        {
            throw new PosApiException(
                "PENDING_SYNC_BEFORE_REPAIR",
                $"Hay {DescribePending(counts)} sin subir al servidor. "
                    + "Conecta el equipo y espera a que suban antes de volver a emparejarlo. "
                    + "Si el equipo está revocado y no pueden subir, un encargado puede "
                    + "forzar el emparejamiento con un código del MISMO terminal.");
        }

        // WriteLogAsync swallows event-log failures, so a broken log cannot block a forced pairing
        // that was already authorized.
        await WriteLogAsync(
            EventLevel.Warn,
            "PAIRING_FORCED",
            $"Emparejamiento forzado con {DescribePending(counts)} sin subir. "
                + $"Autoriza: {pairing.AuthorizedBy ?? "sin identificar"}.").ConfigureAwait(false);

        LogForced(_logger, counts.PendingSales, counts.PendingCash);
    }

    private static string DescribePending(OutboxCounts counts)
    {
        // With 3 sales and 0 cash this gives "3 ventas", with 3 and 2 it gives both parts, and
        // with 0 sales and 2 cash it gives "2 movimientos de caja". If Pending is positive while
        // both parts are 0, it reads "0 movimientos de caja".
        if (counts.PendingSales > 0)
        {
            return counts.PendingCash > 0
                ? $"{counts.PendingSales} ventas y {counts.PendingCash} movimientos de caja"
                : $"{counts.PendingSales} ventas";
        }

        return $"{counts.PendingCash} movimientos de caja";
    }

    private async Task WriteLogAsync(EventLevel level, string kind, string message)
    {
        try
        {
            // Every exception is caught and only written to the ILogger, so the caller never sees
            // a logging failure.
            await _log.WriteAsync(level, kind, message).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // El emparejamiento no se frena porque falle el registro de eventos.
            LogEventLogFailed(_logger, ex);
        }
    }

    public async Task<bool> IsPairedAsync(CancellationToken ct = default)
    {
        var device = await _devices.GetAsync(ct).ConfigureAwait(false);
        // A stored but revoked device counts as not paired.
        return device is not null && !device.IsRevoked;
    }

    public async Task UnpairAsync(string performedBy, CancellationToken ct = default)
    {
        // Only local cleanup happens here, with no server call in this method. The state is
        // reported unpaired only if this completes without throwing.
        await _unpairing.UnpairLocallyAsync(performedBy, ct).ConfigureAwait(false);
        _state.ReportUnpaired();
        LogUnpaired(_logger);
    }

    /// <summary>
    /// Exactly six ASCII digits. \z anchors at the true end, unlike $, which would also accept a
    /// trailing newline.
    /// </summary>
    [GeneratedRegex("^[0-9]{6}\\z")]
    private static partial Regex SixDigits();

    [LoggerMessage(Level = LogLevel.Information, Message = "Emparejado con el terminal {Terminal} ({Series})")]
    private static partial void LogPaired(ILogger logger, string terminal, string series);

    /// <summary>
    /// The sales and cash counts come from OutboxCounts.PendingSales and PendingCash at the time of
    /// the forced pairing.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Warning, Message = "Emparejamiento forzado con {Sales} ventas y {Cash} eventos de caja sin subir")]
    private static partial void LogForced(ILogger logger, int sales, int cash);

    [LoggerMessage(Level = LogLevel.Information, Message = "Equipo desemparejado en local")]
    private static partial void LogUnpaired(ILogger logger);

    [LoggerMessage(Level = LogLevel.Warning, Message = "No se pudo escribir en el registro de eventos")]
    private static partial void LogEventLogFailed(ILogger logger, Exception ex);

    /// <summary>
    /// Code is the PosApiException code from the failed catalog refresh. A background refresh has
    /// already been requested when this is logged.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Warning, Message = "Catalogo pendiente tras emparejar: {Code}")]
    private static partial void LogCatalogDeferred(ILogger logger, string code);
}
