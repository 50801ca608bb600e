using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Sales;
using ElbeVio.Pos.Data.Sales;
using ElbeVio.Pos.Data.Storage;
using ElbeVio.Pos.Sync.Http;
using Microsoft.Extensions.Logging;

namespace ElbeVio.Pos.Sync.Services;

/// <summary>
/// <para>
/// ES: Cobro online de un pedido de la cuenta guardado en el servidor. Se hace bajo el lock
/// del push de la outbox: recibo y Verifactu en la venta local y envio al servidor; si no hay
/// respuesta la venta queda pendiente para la outbox.
/// </para>
/// <para>
/// EN: Online charge of an order held on the server. It runs under the outbox push lock:
/// receipt + Verifactu in the local sale and a send to the server; without an answer the
/// sale stays pending for the outbox.
/// </para>
/// </summary>
public sealed partial class ServerOrdersService : IServerOrdersService
{
    private readonly IPosApiClient _api;
    private readonly ISaleIssuer _issuer;
    private readonly ISalesStore _sales;
    private readonly SyncEngine _engine;
    private readonly SyncState _state;
    private readonly IEventLog _log;
    private readonly PosSyncOptions _options;
    private readonly TimeProvider _clock;
    private readonly ILogger<ServerOrdersService> _logger;

    internal ServerOrdersService(
        IPosApiClient api,
        ISaleIssuer issuer,
        ISalesStore sales,
        SyncEngine engine,
        SyncState state,
        IEventLog log,
        PosSyncOptions options,
        TimeProvider clock,
        ILogger<ServerOrdersService> logger)
    {
        _api = api;
        _issuer = issuer;
        _sales = sales;
        _engine = engine;
        _state = state;
        _log = log;
        _options = options;
        _clock = clock;
        _logger = logger;
    }

    /// <inheritdoc />
    public event EventHandler? OrdersChanged;

    /// <inheritdoc />
    public event EventHandler? WhatsappHandoff;

    /// <inheritdoc />
    public Task<OpenOrdersResponse> GetOpenAsync(CancellationToken ct = default) =>
        _api.GetOpenOrdersAsync(ct);

    /// <summary>ES: Avisa a los que muestren la lista de pedidos.</summary>
    internal void RaiseOrdersChanged()
    {
        // An exception thrown by a subscriber is logged and never reaches the caller.
        try { OrdersChanged?.Invoke(this, EventArgs.Empty); }
        catch (Exception ex) { LogSubscriberFailed(_logger, ex); }
    }

    /// <summary>ES: Nuevo handoff de un cliente de WhatsApp.</summary>
    internal void RaiseWhatsappHandoff()
    {
        try { WhatsappHandoff?.Invoke(this, EventArgs.Empty); }
        catch (Exception ex) { LogSubscriberFailed(_logger, ex); }
    }

    /// <inheritdoc />
    public async Task<IssuedSale> ChargeServerOrderAsync(SaleDraft draft, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(draft);
        if (string.IsNullOrWhiteSpace(draft.ServerOrderId))
        {
            throw new ArgumentException("El cobro online necesita ServerOrderId.", nameof(draft));
        }

        // A revoked terminal fails before it pushes or issues anything, so no invoice is created
        // that could never be sent.
        if (_state.Current.Connection == ConnectionState.Revoked)
        {
            throw new PosApiException("DEVICE_REVOKED",
                "Este equipo ha sido revocado en el panel. Vuelve a emparejarlo.", 401, retryable: false);
        }

        // The SaleId is fixed once, here, so both attempts and the lookup all refer to the same
        // sale. That is what lets the server report Duplicate instead of creating a second charge.
        draft = draft with { SaleId = draft.SaleId ?? PosIds.New() };
        IssuedSale? issued = null;
        SaleResult? result = null;
        PosApiException? failure = null;
        // The outcome starts as RolledBack, which covers a result that was rejected and a definite
        // failure.
        ChargeOutcome outcome = ChargeOutcome.RolledBack;
        var connectionSuspended = false;
        Sale? sale = null;
        // The outbox is pushed first, under its own time limit, so earlier pending sales reach the
        // server before this one. Running out of that limit is ignored and the charge goes ahead.
        // Only cancellation by the caller stops the charge here.
        using (var attemptCts = CancellationTokenSource.CreateLinkedTokenSource(ct))
        {
            attemptCts.CancelAfter(_options.RequestTimeout);
            try { await _engine.PushAllAsync(attemptCts.Token).ConfigureAwait(false); }
            catch (OperationCanceledException) when (!ct.IsCancellationRequested)
            {
            }
        }

        // ES: De aqui en adelante se posee el lock del push: no se mezclan otros envios
        // durante la confirmacion o el lookup.
        // EN: The push lock is held from here on: no other pushes interleave during
        // confirmation or lookup.
        using (await _engine.AcquirePushLockAsync(ct).ConfigureAwait(false))
        {
            // Issuance has to happen inside the push lock so the outbox cannot send this sale
            // while the result is still undecided. Every branch below ends in Commit,
            // CommitWithResult or Rollback.
            await using var issuance = await _issuer.BeginIssueAsync(draft, ct).ConfigureAwait(false);
            issued = issuance.Issued;
            // The same SaleId was issued before, for example on a repeated call after an
            // unconfirmed charge. It is not sent again. Its local sync state decides the answer.
            if (issuance.Issued.AlreadyExisted)
            {
                return await ExistingChargeAsync(issuance.Issued, ct).ConfigureAwait(false);
            }

            var startedAt = _clock.GetUtcNow();
            for (var attempt = 1; attempt <= 2; attempt++)
            {
                // The budget is shared by both attempts. For example, with OnlineChargeTimeout at
                // 10 s, the first attempt gets 6 s. If it fails after 6 s, the second attempt gets
                // the remaining 4 s. If nothing is left, no second attempt is sent.
                var remaining = _options.OnlineChargeTimeout - (_clock.GetUtcNow() - startedAt);
                if (remaining <= TimeSpan.Zero)
                {
                    break;
                }

                var attemptTimeout = attempt == 1
                    ? _options.OnlineChargeTimeout * 0.6
                    : remaining;
                try
                {
                    var response = await _api.PostSalesAsync(
                        [issuance.Issued.PayloadJson],
                        attemptTimeout,
                        ct).ConfigureAwait(false);
                    // Only the result for this SaleId counts. A reply without it is treated as a
                    // non-retryable BAD_RESPONSE failure, which ends the loop.
                    result = response.Results.FirstOrDefault(r =>
                        string.Equals(r.SaleId, issued.Sale.SaleId, StringComparison.Ordinal))
                        ?? throw new PosApiException("BAD_RESPONSE",
                            "El servidor no devolvio el resultado del cobro.", 200);
                    failure = null;
                    break;
                }
                catch (PosApiException exception) when (IsUncertain(exception))
                {
                    failure = exception;
                }
                catch (PosApiException exception)
                {
                    failure = exception;
                    break;
                }
                catch (OperationCanceledException) when (ct.IsCancellationRequested)
                {
                    connectionSuspended = true;
                    break;
                }
            }

            if (result is not null && result.Status is BatchItemStatus.Created or BatchItemStatus.Duplicate)
            {
                // CancellationToken.None is passed so the local state is always finished, even
                // after the caller has cancelled. Otherwise the sale would be left half-issued.
                await issuance.CommitWithResultAsync(result, CancellationToken.None).ConfigureAwait(false);
                outcome = ChargeOutcome.Confirmed;
            }
            else if (result is not null)
            {
                await issuance.RollbackAsync(CancellationToken.None).ConfigureAwait(false);
            }
            else if (connectionSuspended || IsUncertain(failure ??= NoResponse()))
            {
                LookupResult lookup;
                if (connectionSuspended)
                {
                    lookup = LookupResult.Unknown;
                }
                else
                {
                    lookup = await LookupAsync(issuance.Issued, ct).ConfigureAwait(false);
                }

                switch (lookup.Kind)
                {
                    case LookupKind.Found:
                        result = lookup.Result;
                        await issuance.CommitWithResultAsync(result!, CancellationToken.None).ConfigureAwait(false);
                        outcome = ChargeOutcome.Confirmed;
                        break;
                    case LookupKind.NotFound:
                        await issuance.RollbackAsync(CancellationToken.None).ConfigureAwait(false);
                        outcome = ChargeOutcome.NotSaved;
                        break;
                    default:
                        // The sale is kept in PENDING state so the outbox sends it later. The
                        // invoice stays issued on this terminal.
                        await issuance.CommitAsync(CancellationToken.None).ConfigureAwait(false);
                        outcome = ChargeOutcome.Unconfirmed;
                        // An error from the lookup takes precedence over the earlier failure. It
                        // is the most recent information about this sale.
                        failure = lookup.Error ?? failure;
                        break;
                }
            }
            else
            {
                await issuance.RollbackAsync(CancellationToken.None).ConfigureAwait(false);
            }
        }

        // issued is always set at this point, because every path out of the locked block either
        // set it or threw.
        sale = issued!.Sale;

        if (outcome == ChargeOutcome.Confirmed)
        {
            // ES: El mensaje deja claro que el cobro se hizo por pedido de la cuenta.
            // EN: The message makes explicit that this was a server-order charge.
            await WriteLogAsync(EventLevel.Info, "ONLINE_CHARGE_CREATED",
                $"{sale!.Invoice.Number} cobro de la cuenta {draft.ServerOrderId} ({result!.Status})")
                .ConfigureAwait(false);
            await _engine.RefreshCountsAsync().ConfigureAwait(false);
            return issued;
        }

        if (outcome == ChargeOutcome.Unconfirmed)
        {
            await WriteLogAsync(EventLevel.Warn, "ONLINE_CHARGE_UNCONFIRMED",
                $"Cobro de la cuenta {draft.ServerOrderId} sin confirmar " +
                $"({(connectionSuspended ? "CANCELED" : failure?.Code)}); " +
                $"venta {sale!.SaleId} {sale.Invoice.Number} guardada en PENDING para la outbox.")
                .ConfigureAwait(false);
            await _engine.RefreshCountsAsync().ConfigureAwait(false);
            // Waking the sync engine lets the outbox try to send the pending sale without waiting
            // for its next cycle.
            _engine.Wake.Set();
            // Cancellation by the caller takes precedence over the unconfirmed error. The sale has
            // already been committed to PENDING before this point.
            ct.ThrowIfCancellationRequested();
            throw Unconfirmed(sale, failure);
        }

        // The server answered with a status other than Accepted or Duplicate. The issuance has
        // already been rolled back, so no invoice is left behind.
        if (result is not null)
        {
            var code = result.Error?.Code ?? "REJECTED";
            await WriteLogAsync(EventLevel.Warn, "ONLINE_CHARGE_REJECTED",
                $"Cobro de la cuenta {draft.ServerOrderId} rechazado: {code} {result.Error?.Message}. " +
                "No se emite factura.").ConfigureAwait(false);
            throw new PosApiException(code,
                result.Error?.Message ?? "El servidor rechazó el cobro.", 200,
                PosErrorCodes.IsRetryableItemError(code))
            {
                Details = result.Error?.Details,
            };
        }

        // The only case that arrives here without a failure is when the loop sent no attempt at
        // all. It is then reported as a timeout.
        failure ??= NoResponse();
        if (outcome == ChargeOutcome.NotSaved)
        {
            await WriteLogAsync(EventLevel.Warn, "ONLINE_CHARGE_NOT_SAVED",
                $"Cobro de la cuenta {draft.ServerOrderId} sin respuesta ({failure.Code}); el servidor " +
                $"confirma que no lo guardo. Venta {sale!.SaleId} {sale.Invoice.Number} deshecha.").ConfigureAwait(false);
        }

        throw failure;
    }

    /// <summary>
    /// ES: Cobro ya emitido antes con el mismo SaleId: se mira su estado local. Si el servidor
    /// ya lo acepto se devuelve; si lo rechazo se avisa; en otro caso queda para la outbox
    /// como cobro sin confirmar.
    /// EN: Charge already issued earlier with the same SaleId: its local state is checked.
    /// If the server accepted it, it is returned; if rejected, that is reported; otherwise it
    /// is left to the outbox as an unconfirmed charge.
    /// </summary>
    private async Task<IssuedSale> ExistingChargeAsync(IssuedSale issued, CancellationToken ct)
    {
        var sale = issued.Sale;
        var local = await _sales.GetAsync(sale.SaleId, ct).ConfigureAwait(false);
        // A missing local row takes the same path as any other state that is not final: the charge
        // is reported as unconfirmed, and the outbox keeps handling it.
        switch (local?.SyncStatus)
        {
            case SyncStatus.Created or SyncStatus.Duplicate:
                return issued;
            case SyncStatus.Rejected:
                throw new PosApiException(local.LastErrorCode ?? "REJECTED",
                    $"El servidor rechazó el cobro guardado como {sale.Invoice.Number}: " +
                    $"{local.LastErrorMessage} " +
                    "La factura queda emitida en este terminal: revísala en Tickets (Rechazadas) " +
                    "y anúlala con un abono si no corresponde.",
                    200, retryable: false)
                {
                    SaleId = sale.SaleId,
                    InvoiceNumber = sale.Invoice.Number,
                };
        }

        _engine.Wake.Set();
        throw Unconfirmed(sale, null);
    }

    /// <summary>
    /// ES: Error neutro para la app: la venta existe, no es un error tecnico de red.
    /// EN: Neutral app error: the sale exists; it is not a technical network failure.
    /// </summary>
    private static PosApiException Unconfirmed(Sale sale, PosApiException? failure) => new(
        "CHARGE_UNCONFIRMED",
        "No se ha podido confirmar el cobro con el servidor. " +
        $"La factura {sale.Invoice.Number} queda guardada y se enviará sola al volver la conexión. " +
        "No imprimas el ticket ni vuelvas a cobrar esta cuenta hasta que aparezca como sincronizada.",
        failure?.Status, false, failure)
    {
        SaleId = sale.SaleId,
        InvoiceNumber = sale.Invoice.Number,
    };

    private static PosApiException NoResponse() => new("TIMEOUT", "El servidor no respondió a tiempo.");

    /// <summary>
    /// ES: Fallo reintentable que no es RATE_LIMITED: no sabemos si el servidor proceso el
    /// cobro. Solo entonces una consulta de idempotencia aporta informacion.
    /// EN: A retryable failure other than RATE_LIMITED: we cannot tell whether the server
    /// processed the charge. Only then is an idempotency side-call worth it.
    /// </summary>
    private static bool IsUncertain(PosApiException failure) =>
        failure.Retryable && failure.Code != "RATE_LIMITED";

    private async Task<LookupResult> LookupAsync(IssuedSale issued, CancellationToken ct)
    {
        var sale = issued.Sale;
        try
        {
            var found = await _api.GetSaleAsync(
                sale.SaleId,
                sale.Invoice.Number,
                sale.Verifactu.Hash,
                _options.OnlineChargeLookupTimeout,
                ct).ConfigureAwait(false);
            // Null means the server says it never saved the sale. Only then is the local issuance
            // rolled back.
            if (found is null)
            {
                return new LookupResult(LookupKind.NotFound, null, null);
            }

            // A lookup counts as Found only if the status is Accepted or Duplicate, the SaleId is
            // the same, and the invoice number is the same when the server returns one. Any
            // mismatch is treated as Unknown, so the sale is never undone on an answer that might
            // belong to another sale.
            if (found.Status is not (BatchItemStatus.Created or BatchItemStatus.Duplicate) ||
                !string.Equals(found.SaleId, sale.SaleId, StringComparison.Ordinal) ||
                found.InvoiceNumber is not null and var number &&
                !string.Equals(number, sale.Invoice.Number, StringComparison.Ordinal))
            {
                return new LookupResult(LookupKind.Unknown, null, new PosApiException(
                    "BAD_RESPONSE",
                    $"La consulta del cobro devolvio otra venta ({found.InvoiceNumber}).",
                    200));
            }

            return new LookupResult(LookupKind.Found, found, null);
        }
        catch (PosApiException exception)
        {
            return new LookupResult(LookupKind.Unknown, null, exception);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            return LookupResult.Unknown;
        }
    }

    private async Task WriteLogAsync(EventLevel level, string kind, string message)
    {
        // Any failure while writing the event log is swallowed, so logging can never change the
        // result of the charge.
        try { await _log.WriteAsync(level, kind, message).ConfigureAwait(false); }
        catch (Exception ex) { LogEventLogFailed(_logger, ex); }
    }

    private enum LookupKind { Unknown, Found, NotFound }

    private sealed record LookupResult(LookupKind Kind, SaleResult? Result, PosApiException? Error)
    {
        public static readonly LookupResult Unknown = new(LookupKind.Unknown, null, null);
    }

    private enum ChargeOutcome { RolledBack, Confirmed, NotSaved, Unconfirmed }

    // ES: Un suscriptor que falla no debe romper al sincronizador: se registra y punto.
    // EN: A failing subscriber must not break the synchronizer: log it and move on.
    [LoggerMessage(Level = LogLevel.Error, Message = "Un suscriptor de OrdersChanged lanzo una excepcion")]
    private static partial void LogSubscriberFailed(ILogger logger, Exception ex);

    // ES: Si falla la escritura del registro solo falta la linea del visor; el cobro no se revierte.
    // EN: If writing the event log fails only the viewer line is missing; the charge is not rolled back.
    [LoggerMessage(Level = LogLevel.Warning, Message = "No se pudo escribir en el registro de eventos")]
    private static partial void LogEventLogFailed(ILogger logger, Exception ex);
}
