/*
 * Keeps one terminal's cash session in SQLite: it opens a session, records cash movements in and
 * out, and closes the session with a Z report. Each step is also stored as a row in cash_events,
 * and that table doubles as the outbox a sync loop drains. The session methods each open their own
 * connection, check the session state and write inside one transaction. The Z report is computed
 * from the local opening amount, sales and movements, both for a preview and at close, where it is
 * frozen into the session row and the CLOSE event. The outbox side expects a fixed order:
 * GetDueAsync picks due PENDING events, MarkSendingAsync marks them SENDING and counts an attempt,
 * and each one is then settled by ApplyResultAsync or, for a failed batch, by
 * MarkAttemptFailedAsync.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Cash;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Data.Storage;
using Dapper;
using Microsoft.Data.Sqlite;

namespace ElbeVio.Pos.Data.Cash;

/// <summary>Implementación SQLite de la caja: ciclo de sesión, eventos y cola de sincronización.</summary>
public sealed class CashRegister : ICashRegister, ICashOutbox
{
    /// <summary>
    /// Aliases match the SessionRow property names so Dapper can map the columns.
    /// </summary>
    private const string SessionColumns = """
        cash_session_id AS CashSessionId, status AS Status, opened_at AS OpenedAt, opened_by AS OpenedBy,
        opening_cents AS OpeningCents, closed_at AS ClosedAt, closed_by AS ClosedBy, counted_cents AS CountedCents,
        z_report_json AS ZReportJson, opening_count_json AS OpeningCountJson, closing_count_json AS ClosingCountJson,
        closing_notes AS ClosingNotes
        """;

    /// <summary>
    /// Source of connections. Every async public method opens a fresh connection from it and
    /// disposes it when the call ends, so no connection or transaction lives between calls.
    /// </summary>
    private readonly IPosDatabase _db;
    /// <summary>
    /// The only time source. Event and audit timestamps come from PosTime.LocalNow, while retry
    /// scheduling uses GetUtcNow in sortable UTC text, so a fake provider controls both.
    /// </summary>
    private readonly TimeProvider _clock;

    /// <summary>
    /// Stores both dependencies as given and queries nothing at construction.
    /// </summary>
    public CashRegister(IPosDatabase database, TimeProvider clock)
    {
        _db = database;
        _clock = clock;
    }

    /// <summary>
    /// Runs without a transaction, so the answer can be out of date by the time the caller acts.
    /// Writers check again inside their own transaction through RequireOpenSessionAsync. If more
    /// than one row is OPEN, QuerySingleOrDefault throws instead of picking one.
    /// </summary>
    public async Task<CashSessionRecord?> GetOpenSessionAsync(CancellationToken cancellationToken = default)
    {
        await using var connection = await _db.OpenAsync(cancellationToken).ConfigureAwait(false);
        const string sql = $"SELECT {SessionColumns} FROM cash_sessions WHERE status = 'OPEN'";
        var row = await connection.QuerySingleOrDefaultAsync<SessionRow>(new CommandDefinition(sql, cancellationToken: cancellationToken))
            .ConfigureAwait(false);
        return row?.ToRecord();
    }

    /// <summary>
    /// Finds a session by id whether it is open or closed, and returns null for an unknown id.
    /// ToRecord turns the stored ISO text and JSON back into typed values.
    /// </summary>
    public async Task<CashSessionRecord?> GetSessionAsync(string cashSessionId, CancellationToken cancellationToken = default)
    {
        await using var connection = await _db.OpenAsync(cancellationToken).ConfigureAwait(false);
        const string sql = $"SELECT {SessionColumns} FROM cash_sessions WHERE cash_session_id = @cashSessionId";
        var row = await connection.QuerySingleOrDefaultAsync<SessionRow>(
                new CommandDefinition(sql, new { cashSessionId }, cancellationToken: cancellationToken))
            .ConfigureAwait(false);
        return row?.ToRecord();
    }

    /// <summary>
    /// Passing a null count skips the count check and leaves opening_count_json NULL.
    /// </summary>
    public Task<CashOpenEvent> OpenAsync(string tpvUserId, long openingCents, CancellationToken cancellationToken = default)
        => OpenAsync(tpvUserId, openingCents, null, cancellationToken);

    /// <summary>
    /// Validates the count, checks that no session is open, inserts the session row and its OPEN
    /// event, writes an audit entry and commits. All of these except the count check share one
    /// transaction.
    /// </summary>
    public async Task<CashOpenEvent> OpenAsync(
        string tpvUserId, long openingCents, CashCount? count, CancellationToken cancellationToken = default)
    {
        // The count is checked before opening a connection, so a mismatch fails without touching
        // the database.
        RequireMatchingCount(count, openingCents, "el fondo");
        // The connection and transaction are disposed by await using, so an exception before the
        // commit leaves the transaction uncommitted and the inserts are not kept.
        await using var connection = await _db.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var tx = connection.BeginTransaction();

        // Only one OPEN session is allowed per terminal. The check and the insert share a
        // transaction so both see the same state.
        const string existsSql = "SELECT cash_session_id FROM cash_sessions WHERE status = 'OPEN'";
        var alreadyOpen = await connection.QuerySingleOrDefaultAsync<string?>(
                new CommandDefinition(existsSql, transaction: tx, cancellationToken: cancellationToken)).ConfigureAwait(false);
        if (alreadyOpen is not null)
            throw new PosException("CASH_ALREADY_OPEN", "Ya hay una caja abierta en este terminal.");

        // The event's session id becomes the new session's primary key, so the session row and its
        // OPEN event always share an id.
        var ev = CashEvents.Open(PosIds.New(), tpvUserId, PosTime.LocalNow(_clock), openingCents);
        const string sql = """
            INSERT INTO cash_sessions (cash_session_id, status, opened_at, opened_by, opening_cents, opening_count_json)
            VALUES (@CashSessionId, 'OPEN', @At, @TpvUserId, @OpeningCents, @countJson)
            """;
        // A count that is present but empty is stored as NULL, the same as no count. The opening
        // amount in opening_cents is stored either way.
        await connection.ExecuteAsync(new CommandDefinition(sql, new
        {
            ev.CashSessionId, At = PosTime.ToIso(ev.At), ev.TpvUserId, ev.OpeningCents,
            countJson = count is { IsEmpty: false } ? count.ToJson() : null,
        }, tx, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // The event row, the session row and the audit entry share the same transaction, so a
        // rollback drops all three together.
        await InsertEventAsync(connection, tx, ev, cancellationToken).ConfigureAwait(false);
        await EventLog.WriteAsync(connection, tx, _clock, EventLevel.Info, "CASH_OPENED",
            $"Caja abierta con {Money.FromCents(openingCents)}", cancellationToken: cancellationToken).ConfigureAwait(false);

        await tx.CommitAsync(cancellationToken).ConfigureAwait(false);
        return ev;
    }

    /// <summary>
    /// Not idempotent: two calls write two separate MOVEMENT events. Without an open session,
    /// RequireOpenSessionAsync throws before anything is written.
    /// </summary>
    public async Task<CashMovementEvent> AddMovementAsync(
        string tpvUserId, CashMovementDirection direction, long amountCents, string reason,
        CancellationToken cancellationToken = default)
    {
        await using var connection = await _db.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var tx = connection.BeginTransaction();
        var sessionId = await RequireOpenSessionAsync(connection, tx, cancellationToken).ConfigureAwait(false);

        // The event is tied to whichever session is open inside this transaction, not to one
        // chosen by the caller.
        var ev = CashEvents.Movement(sessionId, tpvUserId, PosTime.LocalNow(_clock), direction, amountCents, reason);
        await InsertEventAsync(connection, tx, ev, cancellationToken).ConfigureAwait(false);

        await tx.CommitAsync(cancellationToken).ConfigureAwait(false);
        return ev;
    }

    /// <summary>
    /// Like AddMovementAsync, but guarded by a caller-supplied key. It returns the new event the
    /// first time and null for a key it has already recorded.
    /// </summary>
    public async Task<CashMovementEvent?> AddMovementOnceAsync(
        string movementKey,
        string tpvUserId,
        CashMovementDirection direction,
        long amountCents,
        string reason,
        CancellationToken cancellationToken = default)
    {
        // A null, empty or whitespace key throws before any connection is opened.
        ArgumentException.ThrowIfNullOrWhiteSpace(movementKey);

        await using var connection = await _db.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var tx = connection.BeginTransaction();

        // The movement key makes the insert idempotent. A repeated key returns null without
        // checking for an open session, so a replay after the shift has closed still reports
        // "already done" instead of throwing.
        const string existing = "SELECT event_id FROM cash_movement_keys WHERE movement_key = @movementKey";
        var already = await connection.ExecuteScalarAsync<string?>(
            new CommandDefinition(existing, new { movementKey }, tx, cancellationToken: cancellationToken)).ConfigureAwait(false);
        if (already is not null)
        {
            return null;
        }

        // The open-session check comes only after the key lookup, so a new key with no open
        // session throws NoOpenCashSessionException and records nothing.
        var sessionId = await RequireOpenSessionAsync(connection, tx, cancellationToken).ConfigureAwait(false);
        // One timestamp is used both for the event time and for the key row's created_at.
        var now = PosTime.LocalNow(_clock);
        var ev = CashEvents.Movement(sessionId, tpvUserId, now, direction, amountCents, reason);
        await InsertEventAsync(connection, tx, ev, cancellationToken).ConfigureAwait(false);

        // The key row is written in the same transaction as the event, so either both exist or
        // neither does.
        const string insertKey = "INSERT INTO cash_movement_keys (movement_key, event_id, created_at) VALUES (@movementKey, @eventId, @createdAt)";
        await connection.ExecuteAsync(new CommandDefinition(insertKey, new
        {
            movementKey,
            eventId = ev.EventId,
            createdAt = PosTime.ToIso(now),
        }, tx, cancellationToken: cancellationToken)).ConfigureAwait(false);

        await tx.CommitAsync(cancellationToken).ConfigureAwait(false);
        return ev;
    }

    /// <summary>
    /// Runs the same Z computation as CloseAsync but writes nothing. The transaction is never
    /// committed and is simply disposed when the method returns.
    /// </summary>
    public async Task<ZReport> PreviewZReportAsync(CancellationToken cancellationToken = default)
    {
        await using var connection = await _db.OpenAsync(cancellationToken).ConfigureAwait(false);
        // A read-only transaction gives the session lookup and the Z inputs one consistent view.
        await using var tx = connection.BeginTransaction(deferred: true);
        var sessionId = await RequireOpenSessionAsync(connection, tx, cancellationToken).ConfigureAwait(false);
        return await ComputeZAsync(connection, tx, sessionId, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Closes without a count, so no count check runs and closing_count_json stays NULL.
    /// </summary>
    public Task<CashCloseResult> CloseAsync(string tpvUserId, long countedCents, CancellationToken cancellationToken = default)
        => CloseAsync(tpvUserId, countedCents, null, cancellationToken);

    /// <summary>
    /// Adds the count but passes no notes.
    /// </summary>
    public Task<CashCloseResult> CloseAsync(
        string tpvUserId, long countedCents, CashCount? count, CancellationToken cancellationToken = default)
        => CloseAsync(tpvUserId, countedCents, count, null, cancellationToken);

    /// <summary>
    /// Checks the count, then does the rest in one transaction: it finds the open session, computes
    /// Z, marks the row CLOSED, inserts the CLOSE event and writes an audit entry.
    /// </summary>
    public async Task<CashCloseResult> CloseAsync(
        string tpvUserId, long countedCents, CashCount? count, string? notes, CancellationToken cancellationToken = default)
    {
        // As in OpenAsync, a count mismatch throws before the database is touched.
        RequireMatchingCount(count, countedCents, "el efectivo contado");
        // The notes are cleaned once, and the same value goes into the CLOSE event and the
        // closing_notes column.
        var cleanNotes = CashEvents.CleanNotes(notes);

        await using var connection = await _db.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var tx = connection.BeginTransaction();

        // Una sola transacción: si algo falla antes del commit no queda una caja a medio cerrar.
        var sessionId = await RequireOpenSessionAsync(connection, tx, cancellationToken).ConfigureAwait(false);
        // The transaction was begun non-deferred, so this connection holds the write lock from the
        // start. No other writer can add a sale or movement between computing Z and marking the
        // session closed.
        var z = await ComputeZAsync(connection, tx, sessionId, cancellationToken).ConfigureAwait(false);

        // The CLOSE event carries the Z report, so the server receives the same figures that are
        // frozen locally.
        var ev = CashEvents.Close(sessionId, tpvUserId, PosTime.LocalNow(_clock), countedCents, z, notes: cleanNotes);
        const string updateSql = """
            UPDATE cash_sessions SET status = 'CLOSED', closed_at = @At, closed_by = @TpvUserId, counted_cents = @countedCents,
                z_report_json = @zJson, closing_count_json = @countJson, closing_notes = @cleanNotes
            WHERE cash_session_id = @CashSessionId
            """;
        // The serialized Z is stored on the session row. Later reads through ToRecord return this
        // stored report and do not recompute it.
        await connection.ExecuteAsync(new CommandDefinition(updateSql, new
        {
            ev.CashSessionId, At = PosTime.ToIso(ev.At), ev.TpvUserId, countedCents,
            zJson = PosJson.Serialize(z),
            countJson = count is { IsEmpty: false } ? count.ToJson() : null,
            cleanNotes,
        }, tx, cancellationToken: cancellationToken)).ConfigureAwait(false);
        await InsertEventAsync(connection, tx, ev, cancellationToken).ConfigureAwait(false);

        // The result reuses the same z and counted amount that were persisted, so the caller sees
        // exactly what was stored.
        var result = new CashCloseResult(ev, z, countedCents);
        // When the Z has no expected cash figure, the audit message shows 0 for it.
        await EventLog.WriteAsync(connection, tx, _clock, EventLevel.Info, "CASH_CLOSED",
            $"Caja cerrada. Esperado {Money.FromCents(z.ExpectedCashCents ?? 0)}, contado {Money.FromCents(countedCents)}",
            PosJson.Serialize(z), cancellationToken).ConfigureAwait(false);

        await tx.CommitAsync(cancellationToken).ConfigureAwait(false);
        return result;
    }

    /// <summary>
    /// Uses the same inputs as the Z report but summarises them with ShiftSummaryCalculator. It
    /// writes nothing, and the deferred transaction is disposed without a commit.
    /// </summary>
    public async Task<ShiftSummary> GetShiftSummaryAsync(
        string? cashSessionId = null, CancellationToken cancellationToken = default)
    {
        await using var connection = await _db.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var tx = connection.BeginTransaction(deferred: true);
        // An explicit session id is used as given, open or closed. Without one the open session is
        // required and its absence throws.
        var sessionId = cashSessionId ?? await RequireOpenSessionAsync(connection, tx, cancellationToken).ConfigureAwait(false);
        // An unknown explicit session id yields an opening amount of 0 and empty lists instead of
        // an error.
        var (opening, sales, movements) = await LoadZInputsAsync(connection, tx, sessionId, cancellationToken).ConfigureAwait(false);
        return ShiftSummaryCalculator.Compute(opening, sales, movements);
    }

    /// <summary>
    /// Lists the MOVEMENT events of one session in insertion order, with their sync state. An
    /// unknown id gives an empty list.
    /// </summary>
    public async Task<IReadOnlyList<CashMovementRecord>> ListMovementsAsync(
        string cashSessionId, CancellationToken cancellationToken = default)
    {
        await using var connection = await _db.OpenAsync(cancellationToken).ConfigureAwait(false);
        const string sql = """
            SELECT event_id AS EventId, at AS At, tpv_user_id AS TpvUserId, direction AS Direction, amount_cents AS AmountCents,
                   payload_json AS PayloadJson, sync_status AS SyncStatus
            FROM cash_events
            WHERE cash_session_id = @cashSessionId AND type = 'MOVEMENT'
            ORDER BY local_seq
            """;
        var rows = await connection.QueryAsync<MovementRow>(
            new CommandDefinition(sql, new { cashSessionId }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // A direction other than "IN" maps to Out. If the payload does not deserialize to a
        // CashMovementEvent, the reason becomes an empty string.
        return rows.Select(r => new CashMovementRecord(
            r.EventId,
            PosTime.ParseIso(r.At),
            r.TpvUserId,
            r.Direction == "IN" ? CashMovementDirection.In : CashMovementDirection.Out,
            r.AmountCents,
            // 'reason' va dentro del payload JSON del evento MOVEMENT.
            (PosJson.Deserialize<CashEvent>(r.PayloadJson) as CashMovementEvent)?.Movement.Reason ?? string.Empty,
            SyncStatusText.FromDb(r.SyncStatus))).ToList();
    }

    /// <summary>
    /// Returns closed sessions, newest first. The limit is clamped to 1..500, so 0 becomes 1 and
    /// 1000 becomes 500.
    /// </summary>
    public async Task<IReadOnlyList<CashSessionRecord>> ListClosedSessionsAsync(
        int limit = 50, CancellationToken cancellationToken = default)
    {
        await using var connection = await _db.OpenAsync(cancellationToken).ConfigureAwait(false);
        // datetime() normalises the stored ISO text before comparing, and the raw closed_at text
        // breaks ties. Values that datetime() cannot parse give NULL, which SQLite sorts last in
        // descending order.
        const string sql = $"""
            SELECT {SessionColumns} FROM cash_sessions WHERE status = 'CLOSED' ORDER BY datetime(closed_at) DESC, closed_at DESC LIMIT @limit
            """;
        var rows = await connection.QueryAsync<SessionRow>(
            new CommandDefinition(sql, new { limit = Math.Clamp(limit, 1, 500) }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        return rows.Select(r => r.ToRecord()).ToList();
    }

    /// <summary>
    /// The what argument only fills in the error message and does not change the check.
    /// </summary>
    private static void RequireMatchingCount(CashCount? count, long cents, string what)
    {
        // A null or empty count skips the check. Only a count with content must total exactly the
        // declared amount; for example, 10 x 20.00 against 199.99 is rejected.
        if (count is not null && !count.IsEmpty && count.TotalCents != cents)
            throw new PosException(
                "CASH_COUNT_MISMATCH",
                $"El recuento de billetes y monedas ({Money.FromCents(count.TotalCents)}) no coincide con {what} ({Money.FromCents(cents)}).");
    }

    /// <summary>
    /// Read-only selection for the sync loop. It changes no status, so calling it twice without
    /// MarkSendingAsync returns the same rows again.
    /// </summary>
    public async Task<IReadOnlyList<OutboxCashEvent>> GetDueAsync(
        int max = ContractLimits.CashBatchMax, CancellationToken cancellationToken = default)
    {
        await using var connection = await _db.OpenAsync(cancellationToken).ConfigureAwait(false);
        // Returns PENDING events whose retry time has passed, oldest first. A CLOSE event is held
        // back until every sale of its session has left PENDING/SENDING and every earlier event of
        // the same session has too, so the server never receives a close before the data it
        // summarises.
        const string sql = """
            SELECT e.local_seq AS LocalSeq, e.event_id AS EventId, e.cash_session_id AS CashSessionId, e.type AS Type,
                   e.payload_json AS PayloadJson, e.attempts AS Attempts
            FROM cash_events e
            WHERE e.sync_status = 'PENDING'
              AND (e.next_attempt_at IS NULL OR e.next_attempt_at <= @now)
              AND (e.type <> 'CLOSE' OR (
                    NOT EXISTS (SELECT 1 FROM sales s
                                WHERE s.cash_session_id = e.cash_session_id AND s.sync_status IN ('PENDING', 'SENDING'))
                AND NOT EXISTS (SELECT 1 FROM cash_events p
                                WHERE p.cash_session_id = e.cash_session_id AND p.local_seq < e.local_seq
                                  AND p.sync_status IN ('PENDING', 'SENDING'))))
            ORDER BY e.local_seq
            LIMIT @max
            """;
        // The comparison with next_attempt_at is textual, so @now must use the same sortable UTC
        // format that ApplyResultAsync and MarkAttemptFailedAsync write. The batch size is clamped
        // to 1..100 whatever the caller asks for.
        var rows = await connection.QueryAsync<OutboxRow>(
                new CommandDefinition(sql, new { now = DbTime.SortableUtc(_clock.GetUtcNow()), max = Math.Clamp(max, 1, ContractLimits.CashBatchMax) },
                    cancellationToken: cancellationToken))
            .ConfigureAwait(false);

        // The filter runs before LIMIT, so a held-back CLOSE takes no slot in the batch. The hold
        // applies only to CLOSE rows, so a due OPEN of a later session can still be returned while
        // an earlier CLOSE waits.
        return rows.Select(r => new OutboxCashEvent(
            r.LocalSeq, r.EventId, r.CashSessionId, ParseType(r.Type), r.PayloadJson, (int)r.Attempts)).ToList();
    }

    /// <summary>
    /// Flags a batch as in flight just before sending. An empty collection returns without opening
    /// a connection.
    /// </summary>
    public async Task MarkSendingAsync(IReadOnlyCollection<string> eventIds, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(eventIds);
        if (eventIds.Count == 0) return;
        await using var connection = await _db.OpenAsync(cancellationToken).ConfigureAwait(false);
        // Sólo desde PENDING/SENDING: los eventos ya resueltos no vuelven a marcarse como en envío.
        const string sql = """
            UPDATE cash_events SET sync_status = 'SENDING', attempts = attempts + 1, last_attempt_at = @now
            WHERE event_id IN @eventIds AND sync_status IN ('PENDING', 'SENDING')
            """;
        // Dapper expands IN @eventIds into one parameter per id. Every matching row gets attempts
        // + 1, including one already SENDING, so marking the same event twice counts two attempts.
        // last_attempt_at is written in local ISO form, not the sortable UTC used for
        // next_attempt_at.
        await connection.ExecuteAsync(
                new CommandDefinition(sql, new { eventIds, now = PosTime.ToIso(PosTime.LocalNow(_clock)) }, cancellationToken: cancellationToken))
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Settles one event from a server result: it maps the outcome to a local status, writes the
    /// error, result and warning details, schedules a retry when needed and logs final rejections.
    /// It does not change attempts, since MarkSendingAsync already counted them.
    /// </summary>
    public async Task<SyncStatus> ApplyResultAsync(CashResult result, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(result);
        await using var connection = await _db.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var tx = connection.BeginTransaction();

        const string selectSql = "SELECT attempts FROM cash_events WHERE event_id = @EventId";
        // The attempt count read here sets the retry delay below.
        var attempts = await connection.ExecuteScalarAsync<long?>(
                new CommandDefinition(selectSql, new { result.EventId }, tx, cancellationToken: cancellationToken))
            .ConfigureAwait(false);
        // Sin fila: el evento ya no existe localmente. Nada que actualizar.
        if (attempts is null) return SyncStatus.Rejected;

        // Los rechazos con un error reintentable vuelven a la cola.
        var retryable = result.Status == BatchItemStatus.Rejected && PosErrorCodes.IsRetryableItemError(result.Error?.Code);
        // Created and Duplicate are kept as reported. A retryable rejection becomes Pending, and
        // any other status becomes Rejected.
        var status = result.Status switch
        {
            BatchItemStatus.Created => SyncStatus.Created,
            BatchItemStatus.Duplicate => SyncStatus.Duplicate,
            _ => retryable ? SyncStatus.Pending : SyncStatus.Rejected,   // los rechazos definitivos no se reintentan
        };

        var now = PosTime.LocalNow(_clock);
        const string updateSql = """
            UPDATE cash_events SET sync_status = @status, next_attempt_at = @next, last_error_code = @errorCode,
                last_error_message = @errorMessage, result_json = @resultJson, warnings_json = @warningsJson,
                server_session_id = COALESCE(@sessionId, server_session_id),
                synced_at = CASE WHEN @resolved THEN @now ELSE synced_at END
            WHERE event_id = @eventId
            """;
        // For a retry, the delay uses at least attempt 1: stored attempts of 0 or 1 both give
        // DelayFor(1), and 3 gives DelayFor(3). When the result has no session id, COALESCE keeps
        // the server session id already stored. synced_at is set only when IsResolved says the new
        // status is final.
        await connection.ExecuteAsync(new CommandDefinition(updateSql, new
        {
            eventId = result.EventId,
            status = SyncStatusText.ToDb(status),
            next = retryable ? DbTime.SortableUtc(now + RetryPolicy.DelayFor((int)Math.Max(1, attempts.Value))) : null,
            errorCode = result.Error?.Code,
            errorMessage = result.Error?.Message,
            resultJson = PosJson.Serialize(result),
            warningsJson = result.Warnings is { Count: > 0 } ? PosJson.Serialize(result.Warnings) : null,
            sessionId = result.SessionId,
            resolved = SyncStatusText.IsResolved(status),
            now = PosTime.ToIso(now),
        }, tx, cancellationToken: cancellationToken)).ConfigureAwait(false);

        // Only a final rejection reaches the error log. Retryable ones just go back to the queue.
        if (status == SyncStatus.Rejected)
            await EventLog.WriteAsync(connection, tx, _clock, EventLevel.Error, "CASH_EVENT_REJECTED",
                $"Evento de caja {result.EventId} rechazado: {result.Error?.Code} {result.Error?.Message}",
                PosJson.Serialize(result), cancellationToken).ConfigureAwait(false);

        await tx.CommitAsync(cancellationToken).ConfigureAwait(false);
        return status;
    }

    /// <summary>
    /// Reschedules a whole batch after a transport-level failure, giving every row the same error
    /// code and message. An empty collection returns without opening a connection.
    /// </summary>
    public async Task MarkAttemptFailedAsync(
        IReadOnlyCollection<string> eventIds, string errorCode, string message, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(eventIds);
        if (eventIds.Count == 0) return;
        await using var connection = await _db.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var tx = connection.BeginTransaction();

        // Only events still PENDING or SENDING are rescheduled, so a failure reported late cannot
        // pull back an event that ApplyResultAsync already resolved.
        const string selectSql = "SELECT event_id, attempts FROM cash_events WHERE event_id IN @eventIds AND sync_status IN ('PENDING', 'SENDING')";
        // Ids that are unknown or already resolved are left out here, so they are not touched.
        var rows = await connection.QueryAsync<(string EventId, long Attempts)>(
            new CommandDefinition(selectSql, new { eventIds }, tx, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // The tuple deconstructs positionally: the first element is the event id and the second
        // the attempt count used for the delay.
        foreach (var (eventId, attempts) in rows)
        {
            const string updateSql = """
                UPDATE cash_events SET sync_status = 'PENDING', next_attempt_at = @next, last_error_code = @errorCode,
                    last_error_message = @message
                WHERE event_id = @eventId
                """;
            // The delay uses attempts exactly as stored, without the floor of 1 that
            // ApplyResultAsync applies. Each row is updated separately, but all updates commit
            // together.
            await connection.ExecuteAsync(new CommandDefinition(updateSql,
                new { eventId, errorCode, message, next = DbTime.SortableUtc(_clock.GetUtcNow() + RetryPolicy.DelayFor((int)attempts)) },
                tx, cancellationToken: cancellationToken)).ConfigureAwait(false);
        }
        await tx.CommitAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task<int> RecoverInterruptedAsync(CancellationToken cancellationToken = default)
    {
        await using var connection = await _db.OpenAsync(cancellationToken).ConfigureAwait(false);
        // Run at startup: anything left SENDING after a crash goes back to PENDING with no wait,
        // so it is picked up by the next GetDueAsync. Attempts are not reset. Returns the number
        // of rows changed.
        const string sql = "UPDATE cash_events SET sync_status = 'PENDING', next_attempt_at = NULL WHERE sync_status = 'SENDING'";
        // An event sent again after this counts another attempt in MarkSendingAsync, because the
        // count is kept.
        return await connection.ExecuteAsync(new CommandDefinition(sql, cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    /// <summary>
    /// Counts PENDING and SENDING, so events still in flight are included. Created, Duplicate and
    /// Rejected events are not.
    /// </summary>
    public async Task<int> CountPendingAsync(CancellationToken cancellationToken = default)
    {
        await using var connection = await _db.OpenAsync(cancellationToken).ConfigureAwait(false);
        const string sql = "SELECT COUNT(*) FROM cash_events WHERE sync_status IN ('PENDING', 'SENDING')";
        return await connection.ExecuteScalarAsync<int>(new CommandDefinition(sql, cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    // --- privado ------------------------------------------------------------

    private static async Task<string> RequireOpenSessionAsync(SqliteConnection connection, SqliteTransaction tx, CancellationToken ct)
    {
        // Uses the caller's transaction, so the session it finds is the one the caller's later
        // writes in the same transaction see.
        const string sql = "SELECT cash_session_id FROM cash_sessions WHERE status = 'OPEN'";
        // Throws NoOpenCashSessionException when no session is open. QuerySingleOrDefault also
        // throws if more than one row is OPEN.
        return await connection.QuerySingleOrDefaultAsync<string?>(new CommandDefinition(sql, transaction: tx, cancellationToken: ct))
                   .ConfigureAwait(false)
               ?? throw new NoOpenCashSessionException("No hay ninguna caja abierta.");
    }

    // El Z lo calcula el POS con los datos locales de la sesión.
    private static async Task<ZReport> ComputeZAsync(
        SqliteConnection connection, SqliteTransaction tx, string sessionId, CancellationToken ct)
    {
        // ComputeZAsync and GetShiftSummaryAsync share LoadZInputsAsync, so both calculators read
        // the same rows for a session.
        var (opening, sales, movements) = await LoadZInputsAsync(connection, tx, sessionId, ct).ConfigureAwait(false);
        return ZReportCalculator.Compute(opening, sales, movements);
    }

    private static async Task<(long Opening, List<Sale> Sales, List<CashMovement> Movements)> LoadZInputsAsync(
        SqliteConnection connection, SqliteTransaction tx, string sessionId, CancellationToken ct)
    {
        const string openSql = "SELECT opening_cents FROM cash_sessions WHERE cash_session_id = @sessionId";
        // A missing session row makes ExecuteScalar return the default, so the opening amount
        // reads as 0 instead of failing.
        var opening = await connection.ExecuteScalarAsync<long>(new CommandDefinition(openSql, new { sessionId }, transaction: tx, cancellationToken: ct))
            .ConfigureAwait(false);

        // Sales are read in chain order so the calculators see them in the sequence they were
        // recorded.
        const string salesSql = "SELECT payload_json FROM sales WHERE cash_session_id = @sessionId ORDER BY chain_sequence";
        // Each sale is rebuilt from its stored JSON payload, not from separate columns.
        var salesJson = await connection.QueryAsync<string>(new CommandDefinition(salesSql, new { sessionId }, transaction: tx, cancellationToken: ct))
            .ConfigureAwait(false);

        // Any direction other than "IN" is treated as OUT.
        const string movSql = "SELECT direction, amount_cents FROM cash_events WHERE cash_session_id = @sessionId AND type = 'MOVEMENT' ORDER BY local_seq";
        var movRows = await connection.QueryAsync<(string Direction, long AmountCents)>(
                new CommandDefinition(movSql, new { sessionId }, transaction: tx, cancellationToken: ct))
            .ConfigureAwait(false);

        // Movements are rebuilt from direction and amount only. Reason is set to a fixed "-"
        // rather than read from the payload, so the Z inputs carry no per-movement reason.
        return (opening,
            salesJson.Select(PosJson.Deserialize<Sale>).ToList(),
            movRows.Select(m => new CashMovement
            {
                Direction = m.Direction == "IN" ? CashMovementDirection.In : CashMovementDirection.Out,
                AmountCents = m.AmountCents,
                Reason = "-",
            }).ToList());
    }

    /// <summary>
    /// Instance method because it reads _clock for created_at. It returns the Dapper task without
    /// awaiting, and every caller awaits it inside its own transaction.
    /// </summary>
    private Task InsertEventAsync(SqliteConnection connection, SqliteTransaction tx, CashEvent ev, CancellationToken ct)
    {
        // Los movimientos guardan su reason dentro del payload.
        var movement = (ev as CashMovementEvent)?.Movement;
        const string sql = """
            INSERT INTO cash_events (event_id, cash_session_id, type, at, tpv_user_id, direction, amount_cents, payload_json, created_at)
            VALUES (@EventId, @CashSessionId, @Type, @At, @TpvUserId, @Direction, @AmountCents, @Json, @Now)
            """;
        // The direction and amount columns are filled only for movement events and are NULL for
        // OPEN and CLOSE. at is the event's own time, while created_at is read again from the
        // clock at insert time.
        return connection.ExecuteAsync(new CommandDefinition(sql, new
        {
            ev.EventId, ev.CashSessionId,
            Type = CashEvent.TypeName(ev.Type),
            At = PosTime.ToIso(ev.At),
            ev.TpvUserId,
            Direction = movement is null ? null : movement.Direction == CashMovementDirection.In ? "IN" : "OUT",
            AmountCents = movement?.AmountCents,
            Json = PosJson.Serialize(ev),
            Now = PosTime.ToIso(PosTime.LocalNow(_clock)),
        }, tx, cancellationToken: ct));
    }

    /// <summary>
    /// Any value other than OPEN or MOVEMENT is read as Close.
    /// </summary>
    private static CashEventType ParseType(string value) => value switch
    {
        "OPEN" => CashEventType.Open,
        "MOVEMENT" => CashEventType.Movement,
        _ => CashEventType.Close,
    };

    /// <summary>
    /// Dapper target for GetDueAsync, filled through the column aliases. Attempts is a long because
    /// SQLite returns integers as 64-bit and is narrowed to int afterwards.
    /// </summary>
    private sealed class OutboxRow
    {
        public long LocalSeq { get; set; }
        public long Attempts { get; set; }
        public string EventId { get; set; } = string.Empty;
        public string CashSessionId { get; set; } = string.Empty;
        public string Type { get; set; } = string.Empty;
        public string PayloadJson { get; set; } = string.Empty;
    }

    /// <summary>
    /// Dapper target for ListMovementsAsync. At and SyncStatus stay as text here and are parsed
    /// when the record is built.
    /// </summary>
    private sealed class MovementRow
    {
        public long AmountCents { get; set; }
        public string EventId { get; set; } = string.Empty;
        public string At { get; set; } = string.Empty;
        public string TpvUserId { get; set; } = string.Empty;
        public string Direction { get; set; } = string.Empty;
        public string PayloadJson { get; set; } = string.Empty;
        public string SyncStatus { get; set; } = string.Empty;
    }

    /// <summary>
    /// Raw session row. The nullable columns stay NULL while the session is open and are filled by
    /// CloseAsync, except the opening count, which is set at open when a non-empty count is given.
    /// </summary>
    private sealed class SessionRow
    {
        public string CashSessionId { get; set; } = string.Empty;
        public string Status { get; set; } = string.Empty;
        public string OpenedAt { get; set; } = string.Empty;
        public string OpenedBy { get; set; } = string.Empty;
        public long OpeningCents { get; set; }
        public string? ClosedAt { get; set; }
        public string? ClosedBy { get; set; }
        public long? CountedCents { get; set; }
        public string? ZReportJson { get; set; }
        public string? OpeningCountJson { get; set; }
        public string? ClosingCountJson { get; set; }
        public string? ClosingNotes { get; set; }

        /// <summary>
        /// IsOpen is true only for the exact text "OPEN". A closed row without a Z report gives a
        /// null ZReport instead of failing, and both count columns go through CashCount.FromJson
        /// even when NULL.
        /// </summary>
        public CashSessionRecord ToRecord() => new()
        {
            CashSessionId = CashSessionId,
            IsOpen = Status == "OPEN",
            OpenedAt = PosTime.ParseIso(OpenedAt),
            OpenedBy = OpenedBy,
            OpeningCents = OpeningCents,
            ClosedAt = ClosedAt is null ? null : PosTime.ParseIso(ClosedAt),
            ClosedBy = ClosedBy,
            CountedCents = CountedCents,
            ZReport = ZReportJson is null ? null : PosJson.Deserialize<ZReport>(ZReportJson),
            OpeningCount = CashCount.FromJson(OpeningCountJson),
            ClosingCount = CashCount.FromJson(ClosingCountJson),
            ClosingNotes = ClosingNotes,
        };
    }
}
