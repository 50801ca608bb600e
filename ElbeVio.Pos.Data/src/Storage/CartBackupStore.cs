/*
 * Keeps a copy of the cart in progress in row 1 of cart_backup, so that a ticket survives an
 * unexpected shutdown. SaveAsync upserts that row, or deletes it when the cart has no items.
 * GetAsync reads the row without changing it, and ClearAsync removes it. RecoverToParkedAsync
 * consumes the row inside one transaction. It discards the row when it is empty or its charging
 * sale already exists in sales, and otherwise turns it into an ACTIVE parked ticket labelled
 * "Recuperado" and logs the recovery. Each method opens its own connection, so calls share state
 * only through the database.
 */
using ElbeVio.Pos.Core;
using Dapper;

namespace ElbeVio.Pos.Data.Storage;

public sealed class CartBackupStore : ICartBackupStore
{
    private readonly IPosDatabase _database;
    /// <summary>
    /// Source of the local updated_at time and of the local and UTC parked times.
    /// </summary>
    private readonly TimeProvider _clock;

    public CartBackupStore(IPosDatabase database, TimeProvider clock)
    {
        _database = database;
        _clock = clock;
    }

    public async Task SaveAsync(CartBackup backup, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(backup);
        // A zero or negative item count leaves nothing worth recovering, so the stored copy is
        // deleted instead of written, and no connection is opened here.
        if (backup.ItemCount <= 0)
        {
            await ClearAsync(cancellationToken).ConfigureAwait(false);
            return;
        }

        await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
        // The fixed id 1 with ON CONFLICT makes every save overwrite the same row, including every
        // column. A save whose table or charging sale is null therefore clears the values from the
        // previous copy.
        const string sql = """
                           INSERT INTO cart_backup (id, tpv_user_id, item_count, total_cents, payload_json, table_id, table_name, charging_sale_id, updated_at)
                           VALUES (1, @TpvUserId, @ItemCount, @TotalCents, @PayloadJson, @TableId, @TableName, @ChargingSaleId, @now)
                           ON CONFLICT (id) DO UPDATE SET tpv_user_id = excluded.tpv_user_id, item_count = excluded.item_count,
                               total_cents = excluded.total_cents, payload_json = excluded.payload_json, table_id = excluded.table_id,
                               table_name = excluded.table_name, charging_sale_id = excluded.charging_sale_id, updated_at = excluded.updated_at
                           """;
        // Local time rendered as ISO text through PosTime, read from the injected TimeProvider.
        var now = PosTime.ToIso(PosTime.LocalNow(_clock));
        await connection.ExecuteAsync(new CommandDefinition(sql, new
        {
            backup.TpvUserId,
            backup.ItemCount,
            backup.TotalCents,
            backup.PayloadJson,
            backup.TableId,
            backup.TableName,
            backup.ChargingSaleId,
            now
        }, cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    public async Task ClearAsync(CancellationToken cancellationToken = default)
    {
        await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
        // Deletes every row in the table, not only id 1.
        await connection.ExecuteAsync(
            new CommandDefinition("DELETE FROM cart_backup", cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    public async Task<CartBackup?> GetAsync(CancellationToken cancellationToken = default)
    {
        await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
        const string sql = """
                           SELECT tpv_user_id AS TpvUserId, item_count AS ItemCount, total_cents AS TotalCents, payload_json AS PayloadJson,
                                  table_id AS TableId, table_name AS TableName, charging_sale_id AS ChargingSaleId
                           FROM cart_backup WHERE id = 1
                           """;
        var row = await connection.QuerySingleOrDefaultAsync<Row>(
            new CommandDefinition(sql, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // A missing row yields null, and ToRecord narrows the stored long item count to int.
        return row?.ToRecord();
    }

    /// <summary>
    /// Recuperación tras un cierre inesperado, dentro de una transacción:
    ///  - Si no hay copia, o el carrito estaba vacío → null.
    ///  - Si la venta ya estaba cobrada (charging_sale_id apunta a una venta guardada)
    ///    → la copia se descarta: el ticket ya no es "en curso", es una venta normal.
    ///  - Si no, se convierte en un ticket aparcado y se borra la copia (consumida).
    /// </summary>
    public async Task<ParkedTicket?> RecoverToParkedAsync(CancellationToken cancellationToken = default)
    {
        await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
        // Read, delete, parked insert and event log share this transaction. Leaving the method
        // without CommitAsync disposes it uncommitted, which rolls back, so the backup row
        // survives a failed recovery.
        await using var tx = connection.BeginTransaction();

        const string selectSql = """
                                 SELECT tpv_user_id AS TpvUserId, item_count AS ItemCount, total_cents AS TotalCents, payload_json AS PayloadJson,
                                        table_id AS TableId, table_name AS TableName, charging_sale_id AS ChargingSaleId
                                 FROM cart_backup WHERE id = 1
                                 """;
        var row = await connection.QuerySingleOrDefaultAsync<Row>(
            new CommandDefinition(selectSql, transaction: tx, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // Nothing has been changed yet, so returning without a commit is harmless.
        if (row is null)
        {
            return null;
        }

        // The delete happens before the outcome is decided, so every committing path below
        // consumes the backup and a given copy is recovered at most once.
        await connection.ExecuteAsync(
            new CommandDefinition("DELETE FROM cart_backup", transaction: tx, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // An empty cart is dropped: only the delete is committed.
        if (row.ItemCount <= 0)
        {
            await tx.CommitAsync(cancellationToken).ConfigureAwait(false);
            return null;
        }

        // A charging sale id whose sale row exists means the ticket was already charged, so the
        // copy is dropped with an Info event. An id with no matching sale falls through and is
        // parked like any other cart.
        if (row.ChargingSaleId is not null)
        {
            const string existsSql = "SELECT EXISTS (SELECT 1 FROM sales WHERE sale_id = @chargingSaleId)";
            // EXISTS yields 0 or 1, read as long; any non-zero value counts as found.
            var saleExists = await connection.ExecuteScalarAsync<long>(
                new CommandDefinition(existsSql, new { chargingSaleId = row.ChargingSaleId }, tx, cancellationToken: cancellationToken)).ConfigureAwait(false) != 0;
            if (saleExists)
            {
                await EventLog.WriteAsync(connection, tx, _clock, EventLevel.Info, "CART_ALREADY_CHARGED",
                        $"Copia del ticket en curso descartada al arrancar: ya estaba cobrada (venta {row.ChargingSaleId}).",
                        cancellationToken: cancellationToken)
                    .ConfigureAwait(false);
                await tx.CommitAsync(cancellationToken).ConfigureAwait(false);
                return null;
            }
        }

        // Null when no session is OPEN, and the ticket is then parked without a session. More than
        // one OPEN row makes QuerySingleOrDefault throw, which rolls back the whole recovery.
        const string sessionSql = "SELECT cash_session_id FROM cash_sessions WHERE status = 'OPEN'";
        var session = await connection.QuerySingleOrDefaultAsync<string?>(
            new CommandDefinition(sessionSql, transaction: tx, cancellationToken: cancellationToken)).ConfigureAwait(false);

        // One clock reading is stored twice: as local ISO text in parked_at and as sortable UTC
        // text from DbTime in parked_at_utc.
        var id = PosIds.New();
        var parkedAt = PosTime.LocalNow(_clock);
        const string insertSql = """
                                 INSERT INTO parked_tickets (parked_id, status, label, tpv_user_id, cash_session_id, parked_at, parked_at_utc, item_count, total_cents, payload_json, table_id, table_name)
                                 VALUES (@id, 'ACTIVE', @label, @user, @session, @parkedAt, @parkedAtUtc, @items, @total, @payload, @tableId, @tableName)
                                 """;
        await connection.ExecuteAsync(new CommandDefinition(insertSql, new
        {
            id,
            label = "Recuperado",
            user = row.TpvUserId,
            session,
            parkedAt = PosTime.ToIso(parkedAt),
            parkedAtUtc = DbTime.SortableUtc(_clock.GetUtcNow()),
            items = row.ItemCount,
            total = row.TotalCents,
            payload = row.PayloadJson,
            tableId = row.TableId,
            tableName = row.TableName
        }, tx, cancellationToken: cancellationToken)).ConfigureAwait(false);

        // The Warn entry carries the item count and the total formatted from cents, for example
        // 1250 cents rendered by Money.FromCents.
        await EventLog.WriteAsync(connection, tx, _clock, EventLevel.Warn, "CART_RECOVERED",
                $"Ticket en curso recuperado tras un cierre inesperado: {row.ItemCount} artículos, {Money.FromCents(row.TotalCents)}",
                cancellationToken: cancellationToken)
            .ConfigureAwait(false);
        await tx.CommitAsync(cancellationToken).ConfigureAwait(false);

        // Mirrors the inserted row, but keeps parkedAt as the local DateTimeOffset rather than
        // text, and narrows the item count to int.
        return new ParkedTicket(id, ParkedTicketStatus.Active, "Recuperado", row.TpvUserId, session, parkedAt, (int)row.ItemCount, row.TotalCents, row.PayloadJson)
        {
            TableId = row.TableId,
            TableName = row.TableName
        };
    }

    /// <summary>
    /// Dapper target for both SELECTs; the column aliases match these property names. Integer
    /// columns are read as long.
    /// </summary>
    private sealed class Row
    {
        public string TpvUserId { get; set; } = string.Empty;

        public long ItemCount { get; set; }

        public long TotalCents { get; set; }

        public string PayloadJson { get; set; } = string.Empty;

        public string? TableId { get; set; }

        public string? TableName { get; set; }

        public string? ChargingSaleId { get; set; }

        public CartBackup ToRecord() => new(TpvUserId, (int)ItemCount, TotalCents, PayloadJson)
        {
            TableId = TableId,
            TableName = TableName,
            ChargingSaleId = ChargingSaleId
        };
    }
}
