/*
 * Stores local sales and refunds in SQLite through Dapper and tracks each one's delivery to the
 * backend. Read methods select the shared StoredColumns list into StoredSaleRow and convert each
 * row with ToRecord. The outbox side moves rows through sync_status. GetDueAsync picks due PENDING
 * sales and MarkSendingAsync switches them to SENDING, adding one attempt. After that,
 * ApplyResultAsync records the backend verdict, or MarkAttemptFailedAsync returns the rows to
 * PENDING with a delay. RecoverInterruptedAsync puts SENDING rows left over from an unfinished
 * send back in the queue. Each public method opens its own connection, while the static
 * ApplyResultAsync runs on a connection and transaction supplied by the caller.
 */
using System.Globalization;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Data.Storage;
using Dapper;

namespace ElbeVio.Pos.Data.Sales;

/// <summary>Ventas y anulaciones locales, su estado de sincronización y su outbox.</summary>
public sealed class SalesRepository : ISalesStore, ISalesOutbox
{
    /// <summary>
    /// Each alias matches a StoredSaleRow property, so Dapper maps the columns by name. The two
    /// scalar subqueries follow ticket_invoices in opposite directions. For an invoice row they
    /// give the number of the ticket it replaces, and for a ticket they give the number of the
    /// invoice that replaced it. Each yields NULL when no link exists.
    /// </summary>
    private const string StoredColumns = "sale_id AS SaleId, kind AS Kind, invoice_number AS InvoiceNumber, invoice_type AS InvoiceType, issued_at AS IssuedAt,"
        + "\ntotal_cents AS TotalCents, cash_session_id AS CashSessionId, chain_sequence AS ChainSequence, sync_status AS SyncStatus,"
        + "\nattempts AS Attempts, next_attempt_at AS NextAttemptAt, last_error_code AS LastErrorCode,"
        + "\nlast_error_message AS LastErrorMessage, warnings_json AS WarningsJson, order_id AS OrderId, order_number AS OrderNumber,"
        + "\nprint_count AS PrintCount, payload_json AS PayloadJson,"
        + "\n(SELECT t.invoice_number FROM ticket_invoices ti JOIN sales t ON t.sale_id = ti.ticket_sale_id"
        + "\n WHERE ti.invoice_sale_id = sales.sale_id) AS SubstitutesInvoiceNumber,"
        + "\n(SELECT f.invoice_number FROM ticket_invoices ti JOIN sales f ON f.sale_id = ti.invoice_sale_id"
        + "\n WHERE ti.ticket_sale_id = sales.sale_id) AS InvoicedByNumber";

    /// <summary>
    /// Source of a new connection for every public call; no connection is kept between calls.
    /// </summary>
    private readonly IPosDatabase _database;
    /// <summary>
    /// All current times and retry deadlines come from this clock, so tests can fix "now".
    /// </summary>
    private readonly TimeProvider _clock;

    public SalesRepository(IPosDatabase database, TimeProvider clock)
    {
        _database = database;
        _clock = clock;
    }

    /// <summary>
    /// Returns null when no row has this id.
    /// </summary>
    public async Task<StoredSale?> GetAsync(string saleId, CancellationToken cancellationToken = default)
    {
        await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
        var row = await connection.QuerySingleOrDefaultAsync<StoredSaleRow>(
            new CommandDefinition($"SELECT {StoredColumns} FROM sales WHERE sale_id = @saleId",
                new { saleId }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        return row?.ToRecord();
    }

    /// <summary>
    /// Dapper's QuerySingleOrDefaultAsync returns null for no match and throws if more than one row
    /// carries the same invoice number.
    /// </summary>
    public async Task<StoredSale?> GetByInvoiceNumberAsync(string invoiceNumber, CancellationToken cancellationToken = default)
    {
        await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
        var row = await connection.QuerySingleOrDefaultAsync<StoredSaleRow>(
            new CommandDefinition($"SELECT {StoredColumns} FROM sales WHERE invoice_number = @invoiceNumber",
                new { invoiceNumber }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        return row?.ToRecord();
    }

    /// <summary>
    /// Ascending chain_sequence returns the session's sales in the order they were chained.
    /// </summary>
    public Task<IReadOnlyList<StoredSale>> ListBySessionAsync(string cashSessionId, CancellationToken cancellationToken = default)
        => QueryAsync($"SELECT {StoredColumns} FROM sales WHERE cash_session_id = @cashSessionId ORDER BY chain_sequence",
            new { cashSessionId }, cancellationToken);

    /// <summary>
    /// Newest first by chain position, at most limit rows.
    /// </summary>
    public Task<IReadOnlyList<StoredSale>> ListRecentAsync(int limit = 100, CancellationToken cancellationToken = default)
        => QueryAsync($"SELECT {StoredColumns} FROM sales ORDER BY chain_sequence DESC LIMIT @limit",
            new { limit }, cancellationToken);

    /// <summary>
    /// issued_at is compared as text, so the bare day string sorts before any timestamp of that day
    /// and the next day's bare string sorts after all of them. This half-open range holds only
    /// while issued_at starts with the date in yyyy-MM-dd form.
    /// </summary>
    public Task<IReadOnlyList<StoredSale>> ListByLocalDayAsync(DateOnly day, CancellationToken cancellationToken = default)
        => QueryAsync($"SELECT {StoredColumns} FROM sales WHERE issued_at >= @from AND issued_at < @to ORDER BY chain_sequence DESC",
            new
            {
                from = day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                to = day.AddDays(1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
            }, cancellationToken);

    /// <summary>
    /// A null collection throws; an empty one returns an empty list without opening a connection.
    /// </summary>
    public async Task<IReadOnlyList<StoredSale>> ListRefundsOfAsync(
        IReadOnlyCollection<string> originalSaleIds, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(originalSaleIds);
        if (originalSaleIds.Count == 0) return [];

        // Por lotes: SQLite acota el número de parámetros y `Distinct` evita pasar repetidos.
        var all = new List<StoredSale>();
        // Dapper expands IN @ids into one parameter per id. For example, 1,200 distinct ids become
        // batches of 500, 500 and 200, which means three separate queries.
        foreach (var batch in originalSaleIds.Distinct(StringComparer.Ordinal).Chunk(500))
            all.AddRange(await QueryAsync(
                $"SELECT {StoredColumns} FROM sales WHERE kind = 'REFUND' AND original_sale_id IN @ids ORDER BY chain_sequence",
                new { ids = batch }, cancellationToken).ConfigureAwait(false));
        // Each batch is ordered only within itself, so the merged list is sorted again by
        // ChainSequence to give one global chain order.
        return all.OrderBy(s => s.ChainSequence).ToList();
    }

    /// <summary>
    /// Lists every rejected sale in chain order, with no limit.
    /// </summary>
    public Task<IReadOnlyList<StoredSale>> ListRejectedAsync(CancellationToken cancellationToken = default)
        => QueryAsync($"SELECT {StoredColumns} FROM sales WHERE sync_status = 'REJECTED' ORDER BY chain_sequence",
            null, cancellationToken);

    /// <summary>
    /// Takes the row with the highest chain_sequence whatever its kind or sync status, narrows the
    /// sequence to int, and returns null only when the table is empty.
    /// </summary>
    public async Task<HeartbeatLastInvoice?> GetLastInvoiceAsync(CancellationToken cancellationToken = default)
    {
        await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
        var row = await connection.QuerySingleOrDefaultAsync<LastInvoiceRow>(
            new CommandDefinition("SELECT invoice_series AS Series, invoice_sequence AS Sequence FROM sales ORDER BY chain_sequence DESC LIMIT 1",
                cancellationToken: cancellationToken)).ConfigureAwait(false);
        return row is null ? null : new HeartbeatLastInvoice { Series = row.Series, Sequence = (int)row.Sequence };
    }

    /// <summary>
    /// Adds one to the print counter and stamps the local ISO time. An unknown id matches no row
    /// and is ignored, because the affected-row count is discarded.
    /// </summary>
    public async Task MarkPrintedAsync(string saleId, CancellationToken cancellationToken = default)
    {
        await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
        await connection.ExecuteAsync(new CommandDefinition(
            "UPDATE sales SET print_count = print_count + 1, last_printed_at = @now WHERE sale_id = @saleId",
            new { saleId, now = Now() }, cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    /// <summary>
    /// A sale is due when it is PENDING and its next_attempt_at is either empty or not later than
    /// UTC now, compared as sortable text. max is clamped to the range 1 to SalesBatchMax, so 0
    /// asks for one row and any larger value gets at most a full batch. The chain order sends the
    /// oldest sales first.
    /// </summary>
    public async Task<IReadOnlyList<OutboxSale>> GetDueAsync(int max = ContractLimits.SalesBatchMax, CancellationToken cancellationToken = default)
    {
        await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
        // Excluye las ventas cuyo turno aún tiene el OPEN sin sincronizar; se reintentan
        // en cuanto ese OPEN deja de estar pendiente.
        var rows = await connection.QueryAsync<OutboxRow>(
            new CommandDefinition(
                """
                SELECT s.sale_id AS SaleId, s.chain_sequence AS ChainSequence, s.cash_session_id AS CashSessionId,
                       s.payload_json AS PayloadJson, s.attempts AS Attempts
                FROM sales s
                WHERE s.sync_status = 'PENDING'
                  AND (s.next_attempt_at IS NULL OR s.next_attempt_at <= @now)
                  AND NOT EXISTS (
                      SELECT 1 FROM cash_events e
                      WHERE e.cash_session_id = s.cash_session_id AND e.type = 'OPEN'
                        AND e.sync_status IN ('PENDING', 'SENDING'))
                ORDER BY s.chain_sequence
                LIMIT @max
                """,
                new { now = NowUtcSortable(), max = Math.Clamp(max, 1, ContractLimits.SalesBatchMax) },
                cancellationToken: cancellationToken)).ConfigureAwait(false);

        // Narrows the attempt count to int while building each OutboxSale.
        return rows.Select(r => new OutboxSale(r.SaleId, r.ChainSequence, r.CashSessionId, r.PayloadJson, (int)r.Attempts)).ToList();
    }

    /// <summary>
    /// Only PENDING or SENDING rows change, so ids already resolved stay as they are. Every call
    /// counts one attempt, even for a row that is already SENDING. That count later drives the
    /// backoff delay in MarkAttemptFailedAsync and ApplyResultAsync. An empty collection returns
    /// without opening a connection.
    /// </summary>
    public async Task MarkSendingAsync(IReadOnlyCollection<string> saleIds, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(saleIds);
        if (saleIds.Count == 0) return;

        await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
        await connection.ExecuteAsync(new CommandDefinition(
            """
            UPDATE sales SET sync_status = 'SENDING', attempts = attempts + 1, last_attempt_at = @now
            WHERE sale_id IN @saleIds AND sync_status IN ('PENDING', 'SENDING')
            """,
            new { saleIds, now = Now() }, cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    /// <summary>
    /// Runs the shared logic in its own transaction so the status update and any event-log entry
    /// are committed together. If an exception occurs before CommitAsync, disposing the uncommitted
    /// transaction rolls both back.
    /// </summary>
    public async Task<SyncStatus> ApplyResultAsync(SaleResult result, CancellationToken cancellationToken = default)
    {
        await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var tx = connection.BeginTransaction();
        var status = await ApplyResultAsync(connection, tx, _clock, result, cancellationToken).ConfigureAwait(false);
        await tx.CommitAsync(cancellationToken).ConfigureAwait(false);
        return status;
    }

    /// <summary>
    /// Every matched sale gets the same error code and message. Ids that are missing or no longer
    /// PENDING/SENDING are skipped without error.
    /// </summary>
    public async Task MarkAttemptFailedAsync(
        IReadOnlyCollection<string> saleIds, string errorCode, string message, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(saleIds);
        if (saleIds.Count == 0) return;

        await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var tx = connection.BeginTransaction();

        // Cada venta sigue su propio calendario de reintentos según sus intentos acumulados:
        // varias pendientes con historial distinto no pueden compartir espera.
        var rows = await connection.QueryAsync<(string SaleId, long Attempts)>(
            new CommandDefinition(
                "SELECT sale_id, attempts FROM sales WHERE sale_id IN @saleIds AND sync_status IN ('PENDING', 'SENDING')",
                new { saleIds }, transaction: tx, cancellationToken: cancellationToken)).ConfigureAwait(false);

        // The delay uses the attempt count already raised by MarkSendingAsync. The read and the
        // updates share tx, so each update uses the count read for that row.
        foreach (var (saleId, attempted) in rows)
            await connection.ExecuteAsync(new CommandDefinition(
                """
                UPDATE sales SET sync_status = 'PENDING', next_attempt_at = @next, last_error_code = @errorCode,
                    last_error_message = @message
                WHERE sale_id = @saleId
                """,
                new { saleId, errorCode, message, next = NextAttempt((int)attempted) },
                transaction: tx, cancellationToken: cancellationToken)).ConfigureAwait(false);

        // All the rows return to PENDING together; an exception before this point leaves none of
        // them changed.
        await tx.CommitAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns SENDING rows that never got a result to PENDING and clears next_attempt_at, so
    /// GetDueAsync picks them up at once. The attempt count is kept. The return value is the number
    /// of rows reset.
    /// </summary>
    public async Task<int> RecoverInterruptedAsync(CancellationToken cancellationToken = default)
    {
        await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
        return await connection.ExecuteAsync(new CommandDefinition(
            "UPDATE sales SET sync_status = 'PENDING', next_attempt_at = NULL WHERE sync_status = 'SENDING'",
            cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    /// <summary>
    /// Counts both queued and in-flight sales. Rejected and resolved rows are not counted, but a
    /// transient item rejection goes back to PENDING and therefore is.
    /// </summary>
    public async Task<int> CountPendingAsync(CancellationToken cancellationToken = default)
    {
        await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
        return await connection.ExecuteScalarAsync<int>(new CommandDefinition(
            "SELECT COUNT(*) FROM sales WHERE sync_status IN ('PENDING', 'SENDING')",
            cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    /// <summary>
    /// SQLite's EXISTS yields the integer 0 or 1, which is read as long and compared with 0.
    /// REJECTED sales do not count as unresolved here.
    /// </summary>
    public async Task<bool> HasUnresolvedSalesAsync(string cashSessionId, CancellationToken cancellationToken = default)
    {
        await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
        return await connection.ExecuteScalarAsync<long>(new CommandDefinition(
            "SELECT EXISTS (SELECT 1 FROM sales WHERE cash_session_id = @cashSessionId AND sync_status IN ('PENDING', 'SENDING'))",
            new { cashSessionId }, cancellationToken: cancellationToken)).ConfigureAwait(false) != 0;
    }

    /// <summary>Aplica el resultado por ítem que el backend devuelve dentro del lote. Comparte transacción con el resto del lote.</summary>
    internal static async Task<SyncStatus> ApplyResultAsync(
        Microsoft.Data.Sqlite.SqliteConnection connection, Microsoft.Data.Sqlite.SqliteTransaction tx,
        TimeProvider clock, SaleResult result, CancellationToken cancellationToken)
    {
        // A null result throws before any query runs.
        ArgumentNullException.ThrowIfNull(result);

        // A nullable scalar tells "no such sale" (null) apart from a stored attempt count,
        // including 0.
        var attempted = await connection.ExecuteScalarAsync<long?>(new CommandDefinition(
            "SELECT attempts FROM sales WHERE sale_id = @SaleId", new { result.SaleId }, transaction: tx,
            cancellationToken: cancellationToken)).ConfigureAwait(false);
        if (attempted is null)
        {
            // Resultado de una venta que no existe aquí: se deja rastro y no se toca nada más.
            await EventLog.WriteAsync(connection, tx, clock, EventLevel.Warn, "SALE_RESULT_UNKNOWN",
                $"Resultado para una venta desconocida: {result.SaleId}", null,
                cancellationToken).ConfigureAwait(false);
            // The caller gets Rejected even though no sales row was changed; only the warning
            // event is written.
            return SyncStatus.Rejected;
        }

        // This local time stamps synced_at and is the base for the retry deadline of a transient
        // item.
        var now = PosTime.LocalNow(clock);
        // Los resultados transitorios de ítem no desenganchan la venta: se reencola con
        // backoff para reenviarla en el siguiente lote. El resto es resuelto o rechazado.
        var transientItem = result.Status == BatchItemStatus.Rejected && PosErrorCodes.IsRetryableItemError(result.Error?.Code);
        // Created and Duplicate map directly. Every other status becomes Rejected, except a
        // Rejected item whose error code is retryable, which goes back to Pending. An unexpected
        // status that is not Rejected therefore also ends as Rejected.
        var status = result.Status switch
        {
            BatchItemStatus.Created => SyncStatus.Created,
            BatchItemStatus.Duplicate => SyncStatus.Duplicate,
            _ => transientItem ? SyncStatus.Pending : SyncStatus.Rejected,
        };

        // Error fields are overwritten with the result's values, so a success clears any earlier
        // error. COALESCE keeps the previous order id and number when the result carries none.
        // synced_at is stamped only for a resolved status. Math.Max uses at least one attempt for
        // the delay, so a stored count of 0 still waits DelayFor(1). Warnings that are null or
        // empty are stored as NULL, which ToRecord reads back as an empty list.
        await connection.ExecuteAsync(new CommandDefinition(
            """
            UPDATE sales SET sync_status = @status, next_attempt_at = @next, last_error_code = @errorCode,
                last_error_message = @errorMessage, result_json = @resultJson, warnings_json = @warningsJson,
                order_id = COALESCE(@orderId, order_id), order_number = COALESCE(@orderNumber, order_number),
                synced_at = CASE WHEN @resolved THEN @now ELSE synced_at END
            WHERE sale_id = @saleId
            """,
            new
            {
                saleId = result.SaleId,
                status = SyncStatusText.ToDb(status),
                next = transientItem ? DbTime.SortableUtc(now + RetryPolicy.DelayFor((int)Math.Max(1, attempted.Value))) : null,
                errorCode = result.Error?.Code,
                errorMessage = result.Error?.Message,
                resultJson = PosJson.Serialize(result),
                warningsJson = result.Warnings is { Count: > 0 } warnings ? PosJson.Serialize(warnings) : null,
                orderId = result.OrderId,
                orderNumber = result.OrderNumber,
                resolved = SyncStatusText.IsResolved(status),
                now = PosTime.ToIso(now),
            }, transaction: tx, cancellationToken: cancellationToken)).ConfigureAwait(false);

        // Only final rejections are logged; a transient item that is requeued as Pending writes no
        // event.
        if (status == SyncStatus.Rejected)
            await EventLog.WriteAsync(connection, tx, clock, EventLevel.Warn, "SALE_REJECTED",
                $"Venta {result.SaleId} rechazada: {result.Error?.Code} {result.Error?.Message}",
                PosJson.Serialize(result), cancellationToken).ConfigureAwait(false);

        return status;
    }

    /// <summary>
    /// Opens a connection for the one query and maps every row through ToRecord. One row that fails
    /// to convert makes the whole call throw.
    /// </summary>
    private async Task<IReadOnlyList<StoredSale>> QueryAsync(string sql, object? param, CancellationToken cancellationToken)
    {
        await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
        var rows = await connection.QueryAsync<StoredSaleRow>(
            new CommandDefinition(sql, param, cancellationToken: cancellationToken)).ConfigureAwait(false);
        return rows.Select(r => r.ToRecord()).ToList();
    }

    /// <summary>Hora local actual del punto de venta en formato ISO.</summary>
    private string Now() => PosTime.ToIso(PosTime.LocalNow(_clock));

    /// <summary>Huella UTC ordenable: la espera de reintentos se compara contra esta.</summary>
    private string NowUtcSortable() => DbTime.SortableUtc(_clock.GetUtcNow());

    /// <summary>Fecha ordenable del siguiente intento tras los <paramref name="attempts"/> ya realizados.</summary>
    private string NextAttempt(int attempts) => DbTime.SortableUtc(_clock.GetUtcNow() + RetryPolicy.DelayFor(attempts));

    // Serie y correlativo de la última venta de la cadena.
    private sealed class LastInvoiceRow
    {
        public string Series { get; set; } = string.Empty;
        /// <summary>
        /// SQLite returns integers as 64-bit, so the sequence is read as long and narrowed by the
        /// caller.
        /// </summary>
        public long Sequence { get; set; }
    }

    // Forma de lectura de una venta pendiente del outbox, tal cual la materializa Dapper.
    private sealed class OutboxRow { public string SaleId { get; set; } = string.Empty; public long ChainSequence { get; set; } public string CashSessionId { get; set; } = string.Empty; public string PayloadJson { get; set; } = string.Empty; public long Attempts { get; set; } }

    // Forma de lectura de `StoredSale`, tal cual la materializa Dapper.
    private sealed class StoredSaleRow
    {
        public string SaleId { get; set; } = string.Empty;
        public string Kind { get; set; } = string.Empty;
        public string InvoiceNumber { get; set; } = string.Empty;
        public string InvoiceType { get; set; } = string.Empty;
        public string IssuedAt { get; set; } = string.Empty;
        /// <summary>
        /// Amount in whole cents, stored as an integer.
        /// </summary>
        public long TotalCents { get; set; }
        public string CashSessionId { get; set; } = string.Empty;
        public long ChainSequence { get; set; }
        /// <summary>
        /// Raw database text, converted by SyncStatusText.FromDb in ToRecord.
        /// </summary>
        public string SyncStatus { get; set; } = string.Empty;
        public long Attempts { get; set; }
        public string? NextAttemptAt { get; set; }
        public string? LastErrorCode { get; set; }
        public string? LastErrorMessage { get; set; }
        public string? WarningsJson { get; set; }
        public string? OrderId { get; set; }
        /// <summary>
        /// Null when the backend has not yet assigned an order number.
        /// </summary>
        public long? OrderNumber { get; set; }
        public long PrintCount { get; set; }
        public string PayloadJson { get; set; } = string.Empty;

        /// <summary>Ticket al que sustituye esta factura, o <c>null</c> si no sustituye ninguno.</summary>
        public string? SubstitutesInvoiceNumber { get; set; }
        /// <summary>Factura que sustituye este ticket, o <c>null</c> si no se ha facturado.</summary>
        public string? InvoicedByNumber { get; set; }

        /// <summary>
        /// Only the exact text "REFUND" maps to Refund; any other kind becomes Sale. Enum.Parse is
        /// case-sensitive, so invoice_type must match an InvoiceType member name exactly or the
        /// conversion throws. The counters are narrowed from long to int.
        /// </summary>
        public StoredSale ToRecord() => new()
        {
            SaleId = SaleId,
            Kind = Kind == "REFUND" ? SaleKind.Refund : SaleKind.Sale,
            InvoiceNumber = InvoiceNumber,
            InvoiceType = Enum.Parse<InvoiceType>(InvoiceType),
            IssuedAt = PosTime.ParseIso(IssuedAt),
            TotalCents = TotalCents,
            CashSessionId = CashSessionId,
            ChainSequence = ChainSequence,
            SyncStatus = SyncStatusText.FromDb(SyncStatus),
            Attempts = (int)Attempts,
            NextAttemptAt = NextAttemptAt is null ? null : PosTime.ParseIso(NextAttemptAt),
            LastErrorCode = LastErrorCode,
            LastErrorMessage = LastErrorMessage,
            Warnings = WarningsJson is null ? [] : PosJson.Deserialize<List<string>>(WarningsJson),
            OrderId = OrderId,
            OrderNumber = OrderNumber is null ? null : (int)OrderNumber,
            PrintCount = (int)PrintCount,
            PayloadJson = PayloadJson,
            SubstitutesInvoiceNumber = SubstitutesInvoiceNumber,
            InvoicedByNumber = InvoicedByNumber,
        };
    }
}
