using ElbeVio.Pos.Core;
using ElbeVio.Pos.Data.Storage;
using ElbeVio.Pos.Sync.Internal;
using Microsoft.Extensions.Logging;

namespace ElbeVio.Pos.Sync.Services;

/// <summary>
/// Estado de sincronización de instancia única que se sostiene en memoria.
/// </summary>
public sealed partial class SyncState : ISyncStatus
{
    private readonly Lock _lock = new();
    private readonly PosSyncOptions _options;
    private readonly TimeProvider _clock;
    private readonly IDeviceStore _devices;
    private readonly IEventLog _log;
    private readonly DeviceTokenCache _tokens;
    private readonly ILogger<SyncState> _logger;

    private SyncSnapshot _current = new(
        Connection: ConnectionState.Unknown, PendingSales: 0, PendingCash: 0,
        RejectedSales: 0, RejectedCash: 0, LastSyncAt: null, ClockOffset: null,
        ClockWarning: false, CatalogETag: null, CatalogCheckedAt: null);

    /// <summary>Indica si la revocación ya fue detectada.</summary>
    private int _revoking;

    /// <summary>Última versión mínima exigida que ya se anotó en el registro.</summary>
    private string? _incompatibleVersion;

    /// <summary>
    /// Constructor base para <see cref="SyncState"/>.
    /// </summary>
    public SyncState(
        PosSyncOptions options,
        TimeProvider clock,
        IDeviceStore devices,
        IEventLog log,
        DeviceTokenCache tokens,
        ILogger<SyncState> logger)
    {
        _options = options;
        _clock = clock;
        _devices = devices;
        _log = log;
        _tokens = tokens;
        _logger = logger;
    }

    /// <inheritdoc/>
    public SyncSnapshot Current { get { using (_lock.EnterScope()) { return _current; } } }

    /// <inheritdoc/>
    public event EventHandler<SyncSnapshot>? Changed;

    /// <inheritdoc/>
    public event EventHandler? DeviceRevoked;

    /// <inheritdoc/>
    public event EventHandler? Unpaired;

    /// <inheritdoc/>
    public event EventHandler? Paired;

    /// <inheritdoc/>
    public event EventHandler? CameOnline;

    /// <inheritdoc/>
    public bool CanTalkToServer => Current.Connection is not (ConnectionState.Revoked or ConnectionState.Unpaired);

    /// <inheritdoc/>
    public async Task LoadDeviceStateAsync(CancellationToken ct)
    {
        DeviceRecord? device = await _devices.GetAsync(ct).ConfigureAwait(false);
        // A missing device record means Unpaired. A present, unrevoked device starts as Unknown
        // until connectivity is reported.
        ConnectionState state = device is null ? ConnectionState.Unpaired
                              : device.IsRevoked ? ConnectionState.Revoked
                              : ConnectionState.Unknown;

        Update(s => s with { Connection = state });
    }

    /// <inheritdoc/>
    public void ReportOnline()
    {
        // The previous state is read before the update, so only an Offline-to-Online transition
        // raises CameOnline. Going from Unknown to Online does not raise it.
        bool cameOnline = Current.Connection == ConnectionState.Offline;

        // Revoked and Unpaired are sticky here; only pairing or unpairing moves the state out of
        // them.
        Update(s => s.Connection is ConnectionState.Revoked or ConnectionState.Unpaired
            ? s
            : s with { Connection = ConnectionState.Online });

        if (cameOnline && Current.Connection == ConnectionState.Online)
        {
            try { CameOnline?.Invoke(this, EventArgs.Empty); }
            catch (Exception ex) { LogSubscriberFailed(_logger, ex); }
        }
    }

    /// <inheritdoc/>
    public void ReportOffline() =>
        Update(s => s.Connection is ConnectionState.Revoked or ConnectionState.Unpaired
            ? s
            : s with { Connection = ConnectionState.Offline });

    /// <inheritdoc/>
    public void ReportPaired()
    {
        _tokens.Invalidate();
        Interlocked.Exchange(ref _revoking, 0);
        Update(s => s with { Connection = ConnectionState.Online });

        Paired?.Invoke(this, EventArgs.Empty);
    }

    /// <inheritdoc/>
    public void ReportUnpaired()
    {
        _tokens.Invalidate();
        // Tokens are dropped so no credential from the old pairing is reused.
        Interlocked.Exchange(ref _revoking, 0); // re-arma la detección para futuros revocados
        // Clearing the catalog ETag means the next pairing does not reuse a catalog version from
        // the previous pairing.
        Update(s => s with { Connection = ConnectionState.Unpaired, CatalogETag = null });

        try { Unpaired?.Invoke(this, EventArgs.Empty); }
        catch (Exception ex) { LogSubscriberFailed(_logger, ex); }
    }

    /// <inheritdoc/>
    public void ReportSynced()
    {
        Update(s => s with
        {
            LastSyncAt = PosTime.LocalNow(_clock)
        });
    }

    /// <summary>
    /// Publishes the outcome of an outbox pass: a pass that got something to the server records
    /// the last sync (a pass with nothing to send proves nothing). The engine has already
    /// published the counts. <paramref name="manual"/> tells a pass the user asked for; it is
    /// published the same way.
    /// </summary>
    public void PublishPushResult(PushSummary summary, bool manual)
    {
        if (summary.SalesSent + summary.CashSent > 0) ReportSynced();
    }

    /// <summary>
    /// The server refuses this app version. The event log gets an entry once per required
    /// version, so the viewer tells why nothing uploads.
    /// </summary>
    public void SetIncompatibleVersion(string message, string requiredVersion)
    {
        if (Interlocked.Exchange(ref _incompatibleVersion, requiredVersion) == requiredVersion) return;
        _ = WriteIncompatibleVersionAsync(message, requiredVersion);
    }

    private async Task WriteIncompatibleVersionAsync(string message, string requiredVersion)
    {
        try
        {
            await _log.WriteAsync(EventLevel.Warn, PosApiException.ClientOutdated,
                $"{message} (version minima {requiredVersion})").ConfigureAwait(false);
        }
        catch (Exception ex) { LogEventLogFailed(_logger, ex); }
    }

    /// <inheritdoc/>
    public void SetLastSyncAt(DateTimeOffset? at)
    {
        Update(s =>
        {
            // Applies only while no sync time is known, so a time already set by ReportSynced is
            // never overwritten.
            if (s.LastSyncAt is not null) return s;
            return s with { LastSyncAt = at };
        });
    }

    /// <inheritdoc/>
    public void SetCatalogETag(string? etag)
    {
        Update(s => s with { CatalogETag = etag });
    }

    /// <inheritdoc/>
    public void MarkCatalogChecked()
    {
        Update(s => s with { CatalogCheckedAt = PosTime.LocalNow(_clock) });
    }

    /// <inheritdoc/>
    public void SetCounts(int pendingSales, int pendingCash, int rejectedSales, int rejectedCash)
    {
        Update(s => s with
        {
            PendingSales = pendingSales, PendingCash = pendingCash,
            RejectedSales = rejectedSales, RejectedCash = rejectedCash,
        });
    }

    /// <inheritdoc/>
    public async Task ReportRevokedAsync(CancellationToken ct)
    {
        _tokens.Invalidate();
        // The exchange makes exactly one caller see 0 until ReportPaired or ReportUnpaired resets
        // the flag. Later calls still invalidate tokens and set Revoked, but they skip the event
        // and the store write.
        bool wasAlreadyRevoked = Interlocked.Exchange(ref _revoking, 1) == 1;

        Update(s => s with { Connection = ConnectionState.Revoked });

        // Solo la detección (primera observación) persiste y notifica.
        if (wasAlreadyRevoked) return;

        try { DeviceRevoked?.Invoke(this, EventArgs.Empty); }
        catch (Exception ex) { LogSubscriberFailed(_logger, ex); }
        // The store is written after listeners are notified, and a failed write is only logged.
        // In-memory state stays Revoked whether or not the write succeeds.
        try { await _devices.MarkRevokedAsync(PosTime.LocalNow(_clock), ct).ConfigureAwait(false); }
        catch (Exception ex) { LogRevokeFailed(_logger, ex); }
    }

    /// <inheritdoc/>
    public void ObserveServerTime(DateTimeOffset serverTime, DateTimeOffset sentAt, DateTimeOffset receivedAt)
    {
        // El serverTime es la hora del servidor al momento de contestar: se compara contra el punto medio.
        DateTimeOffset local = sentAt + (receivedAt - sentAt) / 2;
        // A positive offset means the device clock is ahead. Example: sent at 10:00:00 and
        // received at 10:00:02 gives a midpoint of 10:00:01. With server time 10:00:03, the offset
        // is -2 s.
        TimeSpan offset = local - serverTime;
        bool warning = offset.Duration() > _options.ClockWarningThreshold;

        bool wasWarned = Current.ClockWarning;
        Update(s => s with { ClockOffset = offset, ClockWarning = warning });

        // The event log gets an entry only when the warning turns on, not on every observation
        // while it stays on. The write is not awaited, and its failures are logged inside
        // WriteClockWarningAsync.
        if (warning && !wasWarned) _ = WriteClockWarningAsync(offset);
    }

    private async Task WriteClockWarningAsync(TimeSpan offset)
    {
        try
        {
            await _log.WriteAsync(EventLevel.Warn, "CLOCK_SKEW",
                $"El reloj del equipo difiere {offset.TotalSeconds:0} s del servidor.").ConfigureAwait(false);
        }
        catch (Exception ex) { LogEventLogFailed(_logger, ex); }
    }

    private void Update(Func<SyncSnapshot, SyncSnapshot> change)
    {
        SyncSnapshot updated;
        using (_lock.EnterScope())
        {
            // The change function runs inside the lock, so it must stay short and must not raise
            // events or call back into this class. Record equality skips no-op updates, so Changed
            // fires only when some field actually differs.
            updated = change(_current);
            if (updated == _current) return;
            _current = updated;
        }

        // Changed is raised outside the lock, so a subscriber can read Current or call Report
        // methods without deadlocking. A throwing subscriber is logged and never reaches the
        // caller.
        try { Changed?.Invoke(this, updated); }
        catch (Exception ex) { LogSubscriberFailed(_logger, ex); }
    }

    #region Log methods

    /// <param name="logger">Logger a usar.</param>
    /// <param name="ex">Excepción atrapada.</param>
    [LoggerMessage(
        Level = LogLevel.Error,
        Message = "No se pudo marcar el equipo como revocado")]
    private static partial void LogRevokeFailed(ILogger logger, Exception ex);

    /// <param name="logger">Logger a usar.</param>
    /// <param name="ex">Excepción atrapada.</param>
    [LoggerMessage(
        Level = LogLevel.Warning,
        Message = "No se pudo escribir en el registro de eventos")]
    private static partial void LogEventLogFailed(ILogger logger, Exception ex);

    /// <param name="logger">Logger a usar.</param>
    /// <param name="ex">Excepción atrapada.</param>
    [LoggerMessage(
        Level = LogLevel.Error,
        Message = "Un suscriptor de ISyncStatus.Changed lanzo una excepcion")]
    private static partial void LogSubscriberFailed(ILogger logger, Exception ex);

    #endregion Log methods
}
