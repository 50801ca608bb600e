/*
 * Stores parked sales tickets in SQLite through Dapper. Each ticket row starts as ACTIVE and ends
 * as RECOVERED, DISCARDED or EXPIRED, and only a RECOVERED ticket can go back to ACTIVE. Each
 * method that changes state opens its own connection and transaction, changes the row, writes an
 * event log entry inside that same transaction, and then commits, so the change and its log entry
 * are saved together. Reads share the Columns projection, which fills Row objects that ToRecord
 * turns into ParkedTicket records. When a ticket is parked it records the cash session open at
 * that moment, and ExpireAfterCashCloseAsync later uses that session to decide which tickets have
 * expired.
 */
using System.Globalization;
using ElbeVio.Pos.Core;
using Dapper;
using Microsoft.Data.Sqlite;

namespace ElbeVio.Pos.Data.Storage;

/// <summary>
/// Persistencia del aparcado de tickets (0.3.6).
/// </summary>
public sealed class ParkedTicketStore : IParkedTicketStore
{
    /// <summary>
    /// Database factory; every method opens and disposes its own connection through it.
    /// </summary>
    private readonly IPosDatabase _db;
    /// <summary>
    /// Injected clock; every timestamp written here comes from it, both the local ISO form and the
    /// sortable UTC form.
    /// </summary>
    private readonly TimeProvider _clock;

    /// <summary>
    /// Each alias matches a Row property name, so Dapper maps by name. parked_at_utc and ended_by
    /// are written but never read back here.
    /// </summary>
    private const string Columns = """
        parked_id AS ParkedId, status AS Status, label AS Label, tpv_user_id AS TpvUserId,
        cash_session_id AS CashSessionId, parked_at AS ParkedAt, item_count AS ItemCount,
        total_cents AS TotalCents, payload_json AS PayloadJson, ended_at AS EndedAt,
        table_id AS TableId, table_name AS TableName
        """;

    public ParkedTicketStore(IPosDatabase database, TimeProvider clock)
    {
        _db = database;
        _clock = clock;
    }

    public async Task<ParkedTicket> ParkAsync(ParkedTicketDraft draft,
        CancellationToken cancellationToken = default)
    {
        // The user and payload checks run before any connection is opened, so invalid drafts never
        // reach the database.
        ArgumentNullException.ThrowIfNull(draft);
        if (string.IsNullOrWhiteSpace(draft.TpvUserId))
        {
            throw new PosException("PARK_INVALID", "Falta el usuario que aparca el ticket.");
        }
        if (string.IsNullOrWhiteSpace(draft.PayloadJson))
        {
            throw new PosException("PARK_INVALID", "El ticket aparcado no tiene contenido.");
        }
        var label = NormalizeLabel(draft.Label);
        // The same clock gives two stamps: the UTC one fills parked_at_utc, which ListActiveAsync
        // sorts on, and the local one fills parked_at and the returned record.
        var now = _clock.GetUtcNow();
        var parkedAt = PosTime.LocalNow(_clock);
        var id = PosIds.New();

        // If the insert or the log write throws, the transaction is disposed without a commit, so
        // no half-parked ticket remains.
        await using var connection = await _db.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var tx = connection.BeginTransaction();

        // La caja del ticket se resuelve la PRIMERA vez y se queda pegada: así, al recuperarlo
        // tras el cierre, puede verse que quedó aparcado entonces. NO se exige caja abierta.
        var session = await connection.QuerySingleOrDefaultAsync<string?>(new CommandDefinition(
            "SELECT cash_session_id FROM cash_sessions WHERE status = 'OPEN'",
            transaction: tx, cancellationToken: cancellationToken)).ConfigureAwait(false);

        // session is null when no cash session is OPEN. Dapper's QuerySingleOrDefault returns null
        // for zero rows and throws if more than one row matches.
        await connection.ExecuteAsync(new CommandDefinition(
            """
            INSERT INTO parked_tickets (parked_id, status, label, tpv_user_id, cash_session_id, parked_at, parked_at_utc, item_count, total_cents, payload_json, table_id, table_name)
            VALUES (@id, 'ACTIVE', @label, @user, @session, @parkedAt, @parkedAtUtc, @items, @total, @payload, @tableId, @tableName)
            """,
            new
            {
                id,
                label,
                user = draft.TpvUserId,
                session,
                parkedAt = PosTime.ToIso(parkedAt),
                parkedAtUtc = DbTime.SortableUtc(now),
                items = draft.ItemCount,
                total = draft.TotalCents,
                payload = draft.PayloadJson,
                tableId = draft.TableId,
                tableName = draft.TableName
            },
            transaction: tx, cancellationToken: cancellationToken)).ConfigureAwait(false);

        // With table "Terraza 2", label "Cumple", 3 items and 1250 cents, the message reads
        // "Ticket aparcado en la mesa Terraza 2 «Cumple»: 3 art., " followed by
        // Money.FromCents(1250). Without a table or label, those parts are left out.
        await EventLog.WriteAsync(connection, tx, _clock, EventLevel.Info, "TICKET_PARKED",
            $"Ticket aparcado{(draft.TableName is null ? string.Empty : " en la mesa " + draft.TableName)}{(label is null ? string.Empty : " «" + label + "»")}: {draft.ItemCount} art., {Money.FromCents(draft.TotalCents)}",
            cancellationToken: cancellationToken).ConfigureAwait(false);
        await tx.CommitAsync(cancellationToken).ConfigureAwait(false);

        // Built from the inputs rather than re-read, so it carries the trimmed label but no
        // EndedAt.
        return new ParkedTicket(id, ParkedTicketStatus.Active, label, draft.TpvUserId,
            session, parkedAt, draft.ItemCount, draft.TotalCents, draft.PayloadJson)
        { TableId = draft.TableId, TableName = draft.TableName };
    }

    public async Task<IReadOnlyList<ParkedTicket>> ListActiveAsync(
        CancellationToken cancellationToken = default)
    {
        await using var connection = await _db.OpenAsync(cancellationToken).ConfigureAwait(false);
        // Ties on the UTC stamp are broken by parked_id, which keeps the order stable from one
        // call to the next. No transaction is needed because this only reads.
        var rows = await connection.QueryAsync<Row>(new CommandDefinition(
            $"SELECT {Columns} FROM parked_tickets WHERE status = 'ACTIVE' ORDER BY parked_at_utc, parked_id",
            cancellationToken: cancellationToken)).ConfigureAwait(false);
        return rows.Select(r => r.ToRecord()).ToList();
    }

    public async Task<int> CountActiveAsync(CancellationToken cancellationToken = default)
    {
        await using var connection = await _db.OpenAsync(cancellationToken).ConfigureAwait(false);
        return await connection.ExecuteScalarAsync<int>(new CommandDefinition(
            "SELECT COUNT(*) FROM parked_tickets WHERE status = 'ACTIVE'",
            cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns null when the id does not exist or the ticket is no longer ACTIVE. In that case
    /// nothing is committed.
    /// </summary>
    public async Task<ParkedTicket?> TakeAsync(string parkedId, string tpvUserId,
        CancellationToken cancellationToken = default)
    {
        await using var connection = await _db.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var tx = connection.BeginTransaction();

        // Reading the row inside the transaction is the only status guard, because EndAsync
        // updates by id alone.
        var row = await connection.QuerySingleOrDefaultAsync<Row>(new CommandDefinition(
            $"SELECT {Columns} FROM parked_tickets WHERE parked_id = @parkedId AND status = 'ACTIVE'",
            new { parkedId }, transaction: tx, cancellationToken: cancellationToken)).ConfigureAwait(false);
        if (row is null)
        {
            return null;
        }

        // Marks the row RECOVERED and records the user and the end time. The returned time is
        // reused below so the record matches what was stored.
        var endedAt = await EndAsync(connection, tx, parkedId, "RECOVERED", tpvUserId,
            cancellationToken).ConfigureAwait(false);

        await EventLog.WriteAsync(connection, tx, _clock, EventLevel.Info, "TICKET_UNPARKED",
            "Ticket aparcado recuperado" + (row.Label is null ? string.Empty : " «" + row.Label + "»"),
            cancellationToken: cancellationToken).ConfigureAwait(false);
        await tx.CommitAsync(cancellationToken).ConfigureAwait(false);

        // The status and end time are patched in memory rather than re-queried, and all other
        // fields come from the row read above.
        return row.ToRecord() with
        {
            Status = ParkedTicketStatus.Recovered,
            EndedAt = endedAt
        };
    }

    /// <summary>
    /// Sends a RECOVERED ticket back to the ACTIVE list and clears ended_at and ended_by. Returns
    /// false for a missing id or any other status, such as DISCARDED or EXPIRED.
    /// </summary>
    public async Task<bool> ReactivateAsync(string parkedId, string reason,
        CancellationToken cancellationToken = default)
    {
        await using var connection = await _db.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var tx = connection.BeginTransaction();

        // cash_session_id is left unchanged. If that session has since closed, the next
        // ExpireAfterCashCloseAsync call will expire the reactivated ticket.
        var affected = await connection.ExecuteAsync(new CommandDefinition(
            "UPDATE parked_tickets SET status = 'ACTIVE', ended_at = NULL, ended_by = NULL WHERE parked_id = @parkedId AND status = 'RECOVERED'",
            new { parkedId }, transaction: tx, cancellationToken: cancellationToken)).ConfigureAwait(false);
        if (affected == 0)
        {
            return false;
        }

        // Logged at Warn level, with the caller's reason appended as given.
        await EventLog.WriteAsync(connection, tx, _clock, EventLevel.Warn, "TICKET_PARK_RESTORED",
            "Ticket aparcado devuelto a la lista: " + reason,
            cancellationToken: cancellationToken).ConfigureAwait(false);
        await tx.CommitAsync(cancellationToken).ConfigureAwait(false);
        return true;
    }

    /// <summary>
    /// Same shape as TakeAsync. The row is read first both as the ACTIVE guard and to get the label
    /// for the log message.
    /// </summary>
    public async Task<bool> DiscardAsync(string parkedId, string tpvUserId,
        CancellationToken cancellationToken = default)
    {
        await using var connection = await _db.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var tx = connection.BeginTransaction();

        var row = await connection.QuerySingleOrDefaultAsync<Row>(new CommandDefinition(
            $"SELECT {Columns} FROM parked_tickets WHERE parked_id = @parkedId AND status = 'ACTIVE'",
            new { parkedId }, transaction: tx, cancellationToken: cancellationToken)).ConfigureAwait(false);
        if (row is null)
        {
            return false;
        }

        await EndAsync(connection, tx, parkedId, "DISCARDED", tpvUserId, cancellationToken).ConfigureAwait(false);

        await EventLog.WriteAsync(connection, tx, _clock, EventLevel.Info, "TICKET_PARK_DISCARDED",
            "Ticket aparcado descartado" + (row.Label is null ? string.Empty : " «" + row.Label + "»"),
            cancellationToken: cancellationToken).ConfigureAwait(false);
        await tx.CommitAsync(cancellationToken).ConfigureAwait(false);
        return true;
    }

    /// <summary>
    /// Caduca los ACTIVE cuya caja cerró tras ellos.
    /// </summary>
    public async Task<int> ExpireAfterCashCloseAsync(CancellationToken cancellationToken = default)
    {
        // All expirations from both passes share one transaction and one log entry.
        await using var connection = await _db.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var tx = connection.BeginTransaction();

        // A single end time is computed once and stamped on every ticket expired in this call.
        var endedAt = PosTime.ToIso(PosTime.LocalNow(_clock));
        // First pass: in SQL, ACTIVE tickets whose recorded session is now CLOSED.
        var expired = await connection.ExecuteAsync(new CommandDefinition(
            """
            UPDATE parked_tickets SET status = 'EXPIRED', ended_at = @endedAt, ended_by = NULL
            WHERE status = 'ACTIVE' AND cash_session_id IN (SELECT cash_session_id FROM cash_sessions WHERE status = 'CLOSED')
            """,
            new { endedAt }, transaction: tx, cancellationToken: cancellationToken)).ConfigureAwait(false);

        // También los ACTIVE SIN caja asignada: sin esto podrían recuperarse, cobrarse e
        // incluirse, ya caducados, en la NUEVA caja abierta. Se comparan en C#.
        var noSessionTickets = (await connection.QueryAsync<(string Id, string ParkedAt)>(new CommandDefinition(
            "SELECT parked_id, parked_at FROM parked_tickets WHERE status = 'ACTIVE' AND cash_session_id IS NULL",
            transaction: tx, cancellationToken: cancellationToken)).ConfigureAwait(false)).ToList();
        // Second pass: a ticket with no session expires if any closed session was opened at or
        // after the moment it was parked. Sessions that are still OPEN are not considered.
        if (noSessionTickets.Count > 0)
        {
            var closedSessionsOpenedAt = (await connection.QueryAsync<string>(new CommandDefinition(
                "SELECT opened_at FROM cash_sessions WHERE status = 'CLOSED'",
                transaction: tx, cancellationToken: cancellationToken)).ConfigureAwait(false))
                .Select(PosTime.ParseIso).ToList();
            foreach (var (parkedId, parkedAtStr) in noSessionTickets)
            {
                var at = PosTime.ParseIso(parkedAtStr);
                // Example: a ticket parked at 10:00 with no session, and a closed session opened
                // at 11:00, gives 11:00 >= 10:00, so the ticket expires. If the only closed
                // sessions were opened at 09:00, the ticket stays ACTIVE.
                if (!closedSessionsOpenedAt.Any(opened => opened >= at))
                {
                    continue;
                }
                // The update checks ACTIVE again and adds the rows it actually changed, so expired
                // counts tickets from both passes.
                expired += await connection.ExecuteAsync(new CommandDefinition(
                    "UPDATE parked_tickets SET status = 'EXPIRED', ended_at = @endedAt, ended_by = NULL WHERE parked_id = @parkedId AND status = 'ACTIVE'",
                    new { endedAt, parkedId }, transaction: tx, cancellationToken: cancellationToken)).ConfigureAwait(false);
            }
        }

        // No log entry is written when nothing expired. The commit still runs and returns 0.
        if (expired > 0)
        {
            await EventLog.WriteAsync(connection, tx, _clock, EventLevel.Info, "TICKETS_PARK_EXPIRED",
                string.Create(CultureInfo.InvariantCulture,
                    $"{expired} ticket(s) aparcado(s) caducado(s) con el cierre de caja"),
                cancellationToken: cancellationToken).ConfigureAwait(false);
        }
        await tx.CommitAsync(cancellationToken).ConfigureAwait(false);
        return expired;
    }

    /// <summary>
    /// Updates by id without checking status, so callers must confirm the row is ACTIVE in the same
    /// transaction first. Returns the local time it stored so callers can put it in their records.
    /// </summary>
    private async Task<DateTimeOffset> EndAsync(SqliteConnection connection, SqliteTransaction tx,
        string parkedId, string status, string tpvUserId, CancellationToken ct)
    {
        var endedAt = PosTime.LocalNow(_clock);
        await connection.ExecuteAsync(new CommandDefinition(
            "UPDATE parked_tickets SET status = @status, ended_at = @endedAt, ended_by = @tpvUserId WHERE parked_id = @parkedId",
            new { status, endedAt = PosTime.ToIso(endedAt), tpvUserId, parkedId },
            transaction: tx, cancellationToken: ct)).ConfigureAwait(false);
        return endedAt;
    }

    /// <summary>Nombre del ticket aparcado: libre y con tope.</summary>
    internal static string? NormalizeLabel(string? label)
    {
        // Trims the label. Null, empty or whitespace-only labels become null, so "   " is stored
        // as no label and "  Mesa 4 " as "Mesa 4". Longer values are cut to the first
        // MaxLabelLength characters.
        var value = label?.Trim();
        if (string.IsNullOrEmpty(value))
        {
            return null;
        }
        return value.Length <= IParkedTicketStore.MaxLabelLength ? value : value[..IParkedTicketStore.MaxLabelLength];
    }

    /// <summary>
    /// Any stored status outside these four throws, which makes the whole list, take or discard
    /// call fail rather than skip the row.
    /// </summary>
    private static ParkedTicketStatus ParseStatus(string status) => status switch
    {
        "ACTIVE" => ParkedTicketStatus.Active,
        "RECOVERED" => ParkedTicketStatus.Recovered,
        "DISCARDED" => ParkedTicketStatus.Discarded,
        "EXPIRED" => ParkedTicketStatus.Expired,
        _ => throw new InvalidOperationException("Estado de aparcado desconocido: " + status)
    };

    /// <summary>
    /// Mutable target for Dapper. The counts are long because SQLite returns integers as 64-bit
    /// values.
    /// </summary>
    private sealed class Row
    {
        public string ParkedId { get; set; } = string.Empty;
        public string Status { get; set; } = string.Empty;
        public string? Label { get; set; }
        public string TpvUserId { get; set; } = string.Empty;
        public string? CashSessionId { get; set; }
        public string ParkedAt { get; set; } = string.Empty;
        public long ItemCount { get; set; }
        public long TotalCents { get; set; }
        public string PayloadJson { get; set; } = string.Empty;
        public string? EndedAt { get; set; }
        public string? TableId { get; set; }
        public string? TableName { get; set; }

        /// <summary>
        /// Parses the stored ISO strings back into times. A null ended_at stays null, and the table
        /// fields are copied through init properties.
        /// </summary>
        public ParkedTicket ToRecord() => new(
            ParkedId, ParseStatus(Status), Label, TpvUserId, CashSessionId,
            PosTime.ParseIso(ParkedAt), (int)ItemCount, TotalCents, PayloadJson,
            EndedAt is null ? null : PosTime.ParseIso(EndedAt))
        { TableId = TableId, TableName = TableName };
    }
}
