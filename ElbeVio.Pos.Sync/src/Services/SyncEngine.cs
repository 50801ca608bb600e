using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Data.Cash;
using ElbeVio.Pos.Data.Sales;
using ElbeVio.Pos.Data.Storage;
using ElbeVio.Pos.Sync.Http;
using ElbeVio.Pos.Sync.Internal;
using Microsoft.Extensions.Logging;

namespace ElbeVio.Pos.Sync.Services;

/// <summary>
/// Implementacion privada de <see cref="ISyncEngine" />. Orquesta recolectar cambios, agruparlos
/// por canal y enviarlos. Publicar el resultado en el estado (<see cref="SyncState" />)
/// es responsabilidad <strong>de este</strong>, no de la fachada, para que ocurra tambien cuando
/// sincroniza el trabajador en segundo plano.
/// </summary>
public sealed partial class SyncEngine : ISyncEngine, IDisposable
{
    // Avisos de cadena que una venta ACEPTADA puede traer y que el POS solo registra en el log.
    private static readonly HashSet<string> ChainWarnings =
        new(StringComparer.Ordinal) { "HASH_MISMATCH", "CHAIN_GAP", "PREVIOUS_HASH_MISMATCH" };

    // Codigos con los que el POS reconoce que fallo la red: NETWORK_ERROR, TIMEOUT y CANCELED.
    // Una respuesta del SERVIDOR (rechazo por negocio) NO cuenta como fallo de red.
    internal static readonly IReadOnlyCollection<string> NetworkErrorCodes
        = ["NETWORK_ERROR", "TIMEOUT", "CANCELED"];

    private readonly IPosApiClient _api;
    private readonly ISalesOutbox _sales;
    private readonly ICashOutbox _cash;
    private readonly SyncState _state;
    private readonly IOutboxStatus _counts;
    private readonly ILogger<SyncEngine> _logger;

    // Una sola 'pusheada' a la vez cubre todos los canales.
    private readonly SemaphoreSlim _pushLock = new(1, 1);

    // Serializa el arranque (StartAsync): unico punto que recupera partidas colgadas.
    private readonly SemaphoreSlim _startLock = new(1, 1);
    /// <summary>
    /// RunContinuationsAsynchronously keeps callers waiting on WaitStartedAsync from running inline
    /// while _startLock is still held.
    /// </summary>
    private readonly TaskCompletionSource _started
        = new(TaskCreationOptions.RunContinuationsAsynchronously);

    // Senal de 'despierta ya': la disparan los gatillos event-driven (recuperar conexion, emparejar).
    internal AsyncSignal Wake { get; } = new();

    // Se marca al recuperar conexion.
    private int _clearNetworkBackoff;

    internal SyncEngine(IPosApiClient api, ISalesOutbox sales, ICashOutbox cash,
        SyncState state, IOutboxStatus counts, ILogger<SyncEngine> logger)
    {
        _api = api;
        _sales = sales;
        _cash = cash;
        _state = state;
        _counts = counts;
        _logger = logger;

        // Recupera la conexion => el bucle, que duerme, vuelve a comprobar al instante.
        _state.CameOnline += (_, _) =>
        {
            // Interlocked keeps the flag write atomic, because the event may be raised on a
            // different thread from the sync loop.
            Interlocked.Exchange(ref _clearNetworkBackoff, 1);
            Wake.Set();
        };
        // Recien emparejado => una comprobacion al instante.
        _state.Paired += (_, _) => Wake.Set();
    }

    public bool IsStarted => _started.Task.IsCompleted;

    /// <inheritdoc />
    public async Task StartAsync(CancellationToken ct)
    {
        if (IsStarted) return;

        await _startLock.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // This second check runs inside the lock, so two concurrent callers cannot both run
            // the recovery.
            if (IsStarted) return;

            // Partidas interrumpidas por un corte de energia: 'enviando' -> 'pendiente'.
            await _sales.RecoverInterruptedAsync(ct).ConfigureAwait(false);
            await _cash.RecoverInterruptedAsync(ct).ConfigureAwait(false);

            await _state.LoadDeviceStateAsync(ct).ConfigureAwait(false);
            await RefreshCountsAsync(ct).ConfigureAwait(false);

            // PRE-PINTADO: la ultima sync exitosa, leida sin red, deja el campo
            // "Sincronizado el..." en su valor correcto antes del primer barrido.
            _state.SetLastSyncAt(await _counts.GetLastSyncedAtAsync(ct).ConfigureAwait(false));

            // The task completes only after both recoveries, the device state load and the count
            // refresh have succeeded. If any of them throws, IsStarted stays false and the next
            // call retries the whole startup.
            _started.TrySetResult();
            Wake.Set(); // primer barrido
        }
        finally
        {
            _startLock.Release();
        }
    }

    internal Task WaitStartedAsync(CancellationToken ct) => _started.Task.WaitAsync(ct);

    public async Task SyncNowAsync(CancellationToken ct = default)
    {
        // Starting first guarantees that interrupted 'sending' items are back to pending before
        // GetPendingAsync reads them.
        await StartAsync(ct).ConfigureAwait(false);
        await PushAllAsync(ct).ConfigureAwait(false);
    }

    /// <summary>Adquiere el mutex de pusheada (liberalo con <c>.Dispose()</c>/<c>using</c>).</summary>
    internal async Task<IDisposable> AcquirePushLockAsync(CancellationToken ct)
    {
        await _pushLock.WaitAsync(ct).ConfigureAwait(false);
        return new Releaser(_pushLock);
    }

    /// <inheritdoc />
    public async Task<PushSummary> PushAllAsync(CancellationToken ct = default)
    {
        // An unpaired POS returns without taking the push lock and without publishing a result.
        // The summary reports failure but not network down.
        if (_state.Current.Connection == ConnectionState.Unpaired)
            return new PushSummary(false, "POS no emparejado", 0, 0, 0, 0, 0, false);

        // The lock is taken after the unpaired check and is held until the summary is returned, so
        // cash and sales from two callers never interleave.
        using var releaser = await AcquirePushLockAsync(ct).ConfigureAwait(false);

        var salesRejected = 0;
        var cashRejected = 0;
        var salesSent = 0;
        var cashSent = 0;
        var total = 0;
        PosApiException? failure = null;

        try
        {
            // Recuperada la conexion, lo que esperaba por un fallo de red sale ya, sin agotar su espera.
            if (Interlocked.Exchange(ref _clearNetworkBackoff, 0) == 1)
                await _counts.ClearRetryDelayAsync(NetworkErrorCodes, ct).ConfigureAwait(false);

            // Caja antes que ventas (las ventas al contado dependen del turno).
            var cashItems = await _cash.GetDueAsync(cancellationToken: ct).ConfigureAwait(false);
            total += cashItems.Count;

            // Cash is pushed before sales, so sales are read and sent only after every cash result
            // has been applied.
            cashSent = await PushBatchAsync(
                cashItems.Select(e => (e.EventId, e.PayloadJson)).ToList(),
                (ids, t) => _cash.MarkSendingAsync(ids, t),
                async (payloads, t) => (await _api.PostCashAsync(payloads, t).ConfigureAwait(false)).Results,
                (CashResult r) => r.EventId,
                LogAndApplyCashAsync,
                reject: (id, ex) => new CashResult
                {
                    EventId = id,
                    Status = BatchItemStatus.Rejected,
                    Error = new ItemError { Code = ex.Code, Message = ex.Message, Details = ex.Details }
                },
                markFailed: (ids, msg, cd, t) => _cash.MarkAttemptFailedAsync(ids, cd, msg, t),
                ct: ct).ConfigureAwait(false);

            // Sales are read only after the cash batch has been handled, so the sales query sees
            // the state the cash push left behind.
            var saleItems = await _sales.GetDueAsync(cancellationToken: ct).ConfigureAwait(false);
            total += saleItems.Count;

            salesSent = await PushBatchAsync(
                saleItems.Select(s => (s.SaleId, s.PayloadJson)).ToList(),
                (ids, t) => _sales.MarkSendingAsync(ids, t),
                async (payloads, t) => (await _api.PostSalesAsync(payloads, ct: t).ConfigureAwait(false)).Results,
                (SaleResult r) => r.SaleId,
                LogAndApplySaleAsync,
                reject: (id, ex) => new SaleResult
                {
                    SaleId = id,
                    Status = BatchItemStatus.Rejected,
                    Error = new ItemError { Code = ex.Code, Message = ex.Message, Details = ex.Details }
                },
                markFailed: (ids, msg, cd, t) => _sales.MarkAttemptFailedAsync(ids, cd, msg, t),
                ct: ct).ConfigureAwait(false);
        }
        catch (PosApiException ex)
        {
            failure = ex;
            LogPushFailed(_logger, ex.Code, ex.Message);
            // An incompatible version is published only when the server also supplied the required
            // version.
            if (ex.IsVersionIncompatible && ex.RequiredVersion is not null)
                _state.SetIncompatibleVersion(ex.Message, ex.RequiredVersion);
        }

        // The counts are refreshed even after a failure. The safe variant logs read errors, so
        // they cannot replace the push result.
        await RefreshCountsSafeAsync().ConfigureAwait(false);

        // Solo un fallo de transporte cuenta como red caida.
        var httpDown = failure is not null && NetworkErrorCodes.Contains(failure.Code);

        // For example, a TIMEOUT failure gives ok=false and httpDown=true. A failure with code
        // "HTTP_500" gives ok=false and httpDown=false.
        var finalSummary = new PushSummary(
            failure is null, failure is null ? string.Empty : $"{failure.Code} {failure.Message}",
            salesSent, cashSent, salesRejected, cashRejected, total, httpDown);
        _state.PublishPushResult(finalSummary, false);
        return finalSummary;
    }

    /// <summary>Relee los contadores de la outbox y los publica en el estado.</summary>
    public async Task RefreshCountsAsync(CancellationToken ct = default)
    {
        var counts = await _counts.GetCountsAsync(ct).ConfigureAwait(false);
        _state.SetCounts(counts.PendingSales, counts.PendingCash, counts.RejectedSales, counts.RejectedCash);
    }

    public void Dispose()
    {
        _pushLock.Dispose();
        _startLock.Dispose();
        // Wake is disposed here because the engine owns it through its property initializer.
        Wake.Dispose();
    }

    private async Task<int> PushBatchAsync<TResult>(
        IReadOnlyList<(string Id, string PayloadJson)> items,
        Func<IReadOnlyCollection<string>, CancellationToken, Task> markSending,
        Func<IReadOnlyList<string>, CancellationToken, Task<IReadOnlyList<TResult>>> post,
        Func<TResult, string> idOf,
        Func<TResult, Task<SyncStatus>> apply,
        Func<string, PosApiException, TResult> reject,
        Func<IReadOnlyCollection<string>, string, string, CancellationToken, Task> markFailed,
        CancellationToken ct)
    {
        // For an empty list nothing is marked as sending and nothing is posted.
        if (items.Count == 0) return 0;

        var ids = items.Select(i => i.Id).ToList();

        // CAS a 'enviando' antes de postear el lote.
        await markSending(ids, ct).ConfigureAwait(false);

        IReadOnlyList<TResult> results;
        try
        {
            results = await post(items.Select(i => i.PayloadJson).ToList(), ct).ConfigureAwait(false);
        }
        catch (PosApiException ex)
        {
            // Codes starting with "HTTP_" and retryable failures (timeout, network error, 5xx)
            // count as transport failures, and so does a revoked device (the server read none of
            // it; it waits for the till to be paired again). The whole batch is marked failed and
            // the exception is rethrown, which skips the sales batch when it happens during the
            // cash push. Any other code is treated as a rejection of the entire batch.
            if (!IsApiError(ex) || ex.IsDeviceRevoked)
            {
                await markFailed(ids, ex.Message, ex.Code, ct).ConfigureAwait(false);
                throw;
            }

            // Rechazo de NEGOCIO del lote entero: cada partida recibe su resultado de error.
            foreach (var (id, _) in items)
                await apply(reject(id, ex)).ConfigureAwait(false);
            return 0;
        }
        catch (Exception ex)
        {
            // Exceptions other than PosApiException do not propagate. The batch is marked failed
            // with NETWORK_ERROR and 0 is returned, so the sales batch is still attempted after
            // the cash batch fails this way.
            await markFailed(ids, ex.Message, "NETWORK_ERROR", ct).ConfigureAwait(false);
            return 0;
        }

        // If the server returns the same id twice, the last result wins. Results whose id is not
        // in the batch are never applied.
        var byId = new Dictionary<string, TResult>(StringComparer.Ordinal);
        foreach (var r in results)
            byId[idOf(r)] = r;

        // Aplicacion SERIAL en el orden del lote.
        var applied = new HashSet<string>(StringComparer.Ordinal);
        var sent = 0;
        foreach (var (id, _) in items)
        {
            // Items with no result are skipped here. They are not added to 'applied', so they are
            // marked failed below with NO_RESPONSE.
            if (!byId.TryGetValue(id, out var result)) continue;
            var status = await apply(result).ConfigureAwait(false);
            applied.Add(id);
            // Any status other than Rejected counts as sent. The return value therefore includes
            // every applied item that was not rejected.
            if (status != SyncStatus.Rejected) sent++;
        }

        // Las partidas sin respuesta del servidor vuelven a fallido.
        var neverSent = ids.Where(id => !applied.Contains(id)).ToList();
        if (neverSent.Count > 0)
            await markFailed(neverSent, "Sin respuesta", "NO_RESPONSE", ct)
                .ConfigureAwait(false);

        return sent;
    }

    /// <summary>
    /// For example, "HTTP_503" and "TIMEOUT" give false and "INVALID_PAYLOAD" gives true.
    /// </summary>
    private static bool IsApiError(PosApiException ex) =>
        !ex.Retryable && !ex.Code.StartsWith("HTTP_", StringComparison.Ordinal);

    /// <summary>
    /// Aplica el resultado de una venta y registra en el log los avisos de cadena y los rechazos.
    /// </summary>
    private async Task<SyncStatus> LogAndApplySaleAsync(SaleResult result)
    {
        // Desglose fino por cadena sobre una venta ACEPTADA con avisos.
        if (result.Warnings is { Count: > 0 } warnings && warnings.Any(ChainWarnings.Contains))
            LogChainWarning(_logger, result.SaleId, string.Join(",", warnings));
        // Chain warnings are logged before the result is applied. The status comes from the
        // outbox, not from the server result.
        var status = await _sales.ApplyResultAsync(result).ConfigureAwait(false);
        if (status == SyncStatus.Rejected)
            LogRejected(_logger, "venta", result.SaleId, result.Error?.Code, result.Error?.Message);
        return status;
    }

    /// <summary><see cref="LogAndApplySaleAsync" /> para caja.</summary>
    private async Task<SyncStatus> LogAndApplyCashAsync(CashResult result)
    {
        // Cash results carry no chain-warning check; only rejections are logged.
        var status = await _cash.ApplyResultAsync(result).ConfigureAwait(false);
        if (status == SyncStatus.Rejected)
            LogRejected(_logger, "caja", result.EventId, result.Error?.Code, result.Error?.Message);
        return status;
    }

    private async Task RefreshCountsSafeAsync()
    {
        try { await RefreshCountsAsync().ConfigureAwait(false); }
        catch (Exception ex) { LogCountsFailed(_logger, ex); }
    }

    // ---- source-generated logging ----

    [LoggerMessage(Level = LogLevel.Information, Message = "Sincronizacion interrumpida: {Code} {Message}")]
    private static partial void LogPushFailed(ILogger logger, string code, string message);

    [LoggerMessage(Level = LogLevel.Warning, Message = "Venta {SaleId} aceptada con avisos de cadena: {Warnings}")]
    private static partial void LogChainWarning(ILogger logger, string saleId, string warnings);

    [LoggerMessage(Level = LogLevel.Error, Message = "Rechazo definitivo ({Kind}) {Id}: {Code} {Message}")]
    private static partial void LogRejected(ILogger logger, string kind, string id, string? code, string? message);

    [LoggerMessage(Level = LogLevel.Warning, Message = "No se pudieron leer los contadores de la outbox")]
    private static partial void LogCountsFailed(ILogger logger, Exception ex);

    /// <summary>
    /// Libera un <see cref="SemaphoreSlim" /> una sola vez aunque se llame varias veces (el mutex es
    /// compartido entre <c>SyncNowAsync</c> y el trabajador en segundo plano).
    /// </summary>
    private sealed class Releaser : IDisposable
    {
        private readonly SemaphoreSlim _semaphore;
        private int _released;

        public Releaser(SemaphoreSlim semaphore) => _semaphore = semaphore;

        public void Dispose()
        {
            // Only the first Dispose releases the semaphore. A second call, such as an explicit
            // Dispose followed by the end of a using block, does nothing, so the count cannot go
            // above 1.
            if (Interlocked.Exchange(ref _released, 1) == 0) _semaphore.Release();
        }
    }
}
