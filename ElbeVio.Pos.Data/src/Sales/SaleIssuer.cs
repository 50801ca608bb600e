/*
 * Issues a sale under a lock shared per database file. BeginIssueAsync waits on the lock and opens
 * a connection and transaction. A repeated saleId returns the sale already stored. Otherwise
 * IssueInTransactionAsync checks the device, numbering conflicts and the cash session, takes the
 * next invoice sequence and chain position, and writes the sale, counter, chain head, cart-backup
 * deletion and event log. The returned PendingIssuance then owns the connection, transaction and
 * lock until CommitAsync, CommitWithResultAsync, RollbackAsync or DisposeAsync releases them.
 * IssueAsync begins and commits in one call.
 */
using System.Collections.Concurrent;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Numbering;
using ElbeVio.Pos.Core.Sales;
using ElbeVio.Pos.Core.Verifactu;
using ElbeVio.Pos.Data.Storage;
using Dapper;
using Microsoft.Data.Sqlite;

namespace ElbeVio.Pos.Data.Sales;

/// <summary>Emisión bajo candado: existencia por «saleId», bloques, serie, contador, cadena y persistencia del payload en una sola transacción, con auditoría.</summary>
public sealed class SaleIssuer : ISaleIssuer
{
    /// <summary>
    /// Static, so every SaleIssuer in the process shares these semaphores; entries are never
    /// removed, and keys are compared ordinally, so paths that differ only in letter case get
    /// separate semaphores.
    /// </summary>
    private static readonly ConcurrentDictionary<string, SemaphoreSlim> Gates = new(StringComparer.Ordinal);
    private readonly IPosDatabase _database;
    private readonly TimeProvider _clock;

    public SaleIssuer(IPosDatabase database, TimeProvider clock)
    {
        _database = database;
        _clock = clock;
    }

    public async Task<IssuedSale> IssueAsync(SaleDraft draft, CancellationToken cancellationToken = default)
    {
        // The await using matters when CommitAsync throws: DisposeAsync then rolls back and
        // releases the lock; for a repeated saleId commit and dispose do nothing.
        await using var issuance = await BeginIssueAsync(draft, cancellationToken).ConfigureAwait(false);
        await issuance.CommitAsync(cancellationToken).ConfigureAwait(false);
        return issuance.Issued;
    }

    /// <inheritdoc />
    public async Task<ISaleIssuance> BeginIssueAsync(SaleDraft draft, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(draft);

        // A null SaleId skips this format check and also the lookup of an earlier sale below, so
        // such a draft is always issued as new.
        if (draft.SaleId is not null && !PosIds.IsValid(draft.SaleId))
        {
            throw new PosException("SALE_INVALID", "El saleId debe ser un UUID en minúsculas.");
        }

        var gate = GateFor(_database);
        // The wait comes before the try, so a cancellation here throws without releasing a
        // semaphore that was never acquired.
        await gate.WaitAsync(cancellationToken).ConfigureAwait(false);

        SqliteConnection? connection = null;
        SqliteTransaction? tx = null;
        try
        {
            connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
            tx = connection.BeginTransaction();

            // Existencia bajo el lock: un reintento del mismo saleId devuelve lo ya emitido, marcado como AlreadyExisted.
            if (draft.SaleId is not null)
            {
                var existing = await connection.QuerySingleOrDefaultAsync<string>(new CommandDefinition(
                    "SELECT payload_json FROM sales WHERE sale_id = @SaleId",
                    new { draft.SaleId }, transaction: tx, cancellationToken: cancellationToken)).ConfigureAwait(false);
                if (existing is not null)
                {
                    // The catch below runs only on exceptions, so this early return must dispose
                    // the uncommitted transaction and connection and release the lock itself;
                    // nothing has been written at this point.
                    await tx.DisposeAsync().ConfigureAwait(false);
                    await connection.DisposeAsync().ConfigureAwait(false);
                    gate.Release();
                    // The sale is rebuilt from the stored JSON, so the caller gets exactly what
                    // was first persisted, not anything derived from the new draft.
                    return new AlreadyIssued(new IssuedSale(PosJson.Deserialize<Sale>(existing), existing, AlreadyExisted: true));
                }
            }

            var issued = await IssueInTransactionAsync(connection, tx, draft, cancellationToken).ConfigureAwait(false);
            // Nothing is released on success: the connection, transaction and lock pass to
            // PendingIssuance, which must later commit, roll back or be disposed.
            return new PendingIssuance(connection, tx, gate, _clock, issued);
        }
        catch
        {
            // Covers failures in opening, in the lookup and in IssueInTransactionAsync; disposing
            // the uncommitted transaction discards any rows already written in it before the lock
            // is released and the exception rethrown.
            if (tx is not null)
            {
                await tx.DisposeAsync().ConfigureAwait(false);
            }

            if (connection is not null)
            {
                await connection.DisposeAsync().ConfigureAwait(false);
            }

            gate.Release();
            throw;
        }
    }

    /// <summary>
    /// GetFullPath makes relative and absolute spellings of the same file map to one semaphore with
    /// a single slot, so only one issuance at a time runs against that file.
    /// </summary>
    internal static SemaphoreSlim GateFor(IPosDatabase database) =>
        Gates.GetOrAdd(Path.GetFullPath(database.DatabasePath), static _ => new SemaphoreSlim(1, 1));

    /// <summary>Lo que vive dentro de la transacción, persistido y auditado, listo para confirmar o deshacer.</summary>
    internal async Task<IssuedSale> IssueInTransactionAsync(
        SqliteConnection connection, SqliteTransaction tx, SaleDraft draft, CancellationToken ct)
    {
        // Only the device row with id 1 is read; a missing row throws DeviceNotPairedException and
        // a revoked device throws DEVICE_REVOKED before any numbering is touched.
        var row = await connection.QuerySingleOrDefaultAsync<DeviceStore.DeviceRow>(new CommandDefinition(
            """
            SELECT device_id AS DeviceId, terminal_id AS TerminalId, terminal_name AS TerminalName, terminal_kind AS TerminalKind,
            series_code AS SeriesCode, installation_number AS InstallationNumber,
            series_simplified AS SeriesSimplified, series_complete AS SeriesComplete, series_rectifying AS SeriesRectifying,
            restaurant_id AS RestaurantId, restaurant_slug AS RestaurantSlug, restaurant_name AS RestaurantName,
            legal_name AS LegalName, cif AS Cif, paired_at AS PairedAt, revoked_at AS RevokedAt FROM device WHERE id = 1
            """,
            transaction: tx, cancellationToken: ct)).ConfigureAwait(false);
        var device = (row ?? throw new DeviceNotPairedException()).ToRecord();
        if (device.IsRevoked)
        {
            throw new PosException("DEVICE_REVOKED", "Este equipo ha sido revocado en el panel. Vuelve a emparejarlo.");
        }

        var terminal = device.ToTerminalIdentity();

        // Any earlier sale of this installation rejected with a number or chain conflict blocks
        // every new issuance; the one with the lowest chain_sequence is reported.
        var conflict = await connection.QueryFirstOrDefaultAsync<ConflictRow>(new CommandDefinition(
            """
            SELECT invoice_number AS InvoiceNumber, last_error_code AS Code FROM sales
            WHERE sync_status = 'REJECTED' AND installation_number = @InstallationNumber
              AND last_error_code IN (@InvoiceNumberConflict, @ChainConflict)
            ORDER BY chain_sequence LIMIT 1
            """,
            new
            {
                terminal.InstallationNumber,
                InvoiceNumberConflict = "INVOICE_NUMBER_CONFLICT",
                ChainConflict = "CHAIN_CONFLICT"
            },
            transaction: tx, cancellationToken: ct)).ConfigureAwait(false);
        if (conflict is not null)
        {
            throw new NumberingConflictException(conflict.InvoiceNumber, conflict.Code);
        }

        // Any row in numbering_blocks for this installation also blocks issuance, with its own
        // invoice number and code in the exception.
        var pending = await connection.QueryFirstOrDefaultAsync<ConflictRow>(new CommandDefinition(
            "SELECT invoice_number AS InvoiceNumber, code AS Code FROM numbering_blocks WHERE installation_number = @InstallationNumber",
            new { terminal.InstallationNumber },
            transaction: tx, cancellationToken: ct)).ConfigureAwait(false);
        if (pending is not null)
        {
            throw new NumberingConflictException(pending.InvoiceNumber, pending.Code);
        }

        // The draft's cash session wins; otherwise the OPEN session is read, and Dapper's
        // QuerySingleOrDefault throws if more than one session is OPEN; none throws
        // NoOpenCashSessionException.
        var cashSessionId = draft.CashSessionId
            ?? await connection.QuerySingleOrDefaultAsync<string>(new CommandDefinition(
                "SELECT cash_session_id FROM cash_sessions WHERE status = 'OPEN'",
                transaction: tx, cancellationToken: ct)).ConfigureAwait(false)
            ?? throw new NoOpenCashSessionException("No hay ninguna caja abierta.");

        // The status is checked again even for a draft-supplied id: an unknown id yields null and
        // fails the same way as a closed session.
        var status = await connection.QuerySingleOrDefaultAsync<string>(new CommandDefinition(
            "SELECT status FROM cash_sessions WHERE cash_session_id = @cashSessionId",
            new { cashSessionId },
            transaction: tx, cancellationToken: ct)).ConfigureAwait(false);
        if (!string.Equals(status, "OPEN", StringComparison.Ordinal))
        {
            throw new NoOpenCashSessionException("La caja indicada no está abierta.");
        }

        // The fiscal year comes from the local issue time, so each series restarts per year: with
        // no counter row, lastSequence is 0 and the first sale gets sequence 1.
        var issuedAt = PosTime.LocalNow(_clock);
        var series = SaleBuilder.ResolveSeries(draft, terminal);
        var fiscalYear = issuedAt.Year;

        var lastSequence = await connection.QuerySingleOrDefaultAsync<long?>(new CommandDefinition(
            "SELECT last_sequence FROM invoice_counters WHERE series = @series AND fiscal_year = @fiscalYear",
            new { series, fiscalYear },
            transaction: tx, cancellationToken: ct)).ConfigureAwait(false) ?? 0;

        // When the stored counter has already reached InvoiceNumbering.MaxSequence, issuance
        // throws instead of wrapping to a reused number.
        if (lastSequence >= InvoiceNumbering.MaxSequence)
        {
            throw new InvoiceSequenceExhaustedException(series, fiscalYear);
        }

        // Example: last_sequence 41 gives sequence 42, which is later written back as the
        // counter's new value.
        var sequence = (int)lastSequence + 1;

        var chain = await connection.QuerySingleOrDefaultAsync<ChainRow>(new CommandDefinition(
            """
            SELECT last_chain_sequence AS LastChainSequence, last_hash AS LastHash, last_generated_at AS LastGeneratedAt
            FROM verifactu_chain WHERE installation_number = @InstallationNumber
            """,
            new { terminal.InstallationNumber },
            transaction: tx, cancellationToken: ct)).ConfigureAwait(false);

        // With no chain row, chainSequence is 1 and previousHash null; chainSequence above 1
        // implies a row exists, so with last 7 the sale gets 8 and links to that row's hash.
        var chainSequence = (chain?.LastChainSequence ?? 0L) + 1;
        var previousHash = chainSequence == 1 ? null : chain!.LastHash;

        // A clock earlier than the last chained record only logs CLOCK_BACKWARDS inside this
        // transaction; issuance continues, and an unparseable stored time skips the check.
        if (chain?.LastGeneratedAt is { } lastAt
            && PosTime.TryParseIso(lastAt, out var lastGeneratedAt) && issuedAt < lastGeneratedAt)
        {
            await EventLog.WriteAsync(connection, tx, _clock, EventLevel.Warn, "CLOCK_BACKWARDS",
                $"La hora del equipo ({PosTime.ToIso(issuedAt)}) es anterior al registro previo ({lastAt}).", null, ct).ConfigureAwait(false);
        }

        var issuedAtIso = PosTime.ToIso(issuedAt);
        // The values stored below (number, series, hash, generated time) are read from the built
        // sale, not from the local variables computed above.
        var sale = SaleBuilder.Build(
            draft,
            terminal,
            new SaleIssuePosition(issuedAt, sequence, chainSequence, previousHash),
            cashSessionId);
        // This exact string is stored in payload_json and returned, and a later retry with the
        // same saleId returns it again.
        var payloadJson = PosJson.Serialize(sale);

        // The new row starts as PENDING, and created_at uses the same issue timestamp as the
        // counter and chain updates.
        await connection.ExecuteAsync(new CommandDefinition(
            """
            INSERT INTO sales (sale_id, kind, original_sale_id, invoice_number, invoice_series, fiscal_year, invoice_sequence,
                invoice_type, installation_number, chain_sequence, hash, previous_hash, cash_session_id, tpv_user_id, issued_at,
                total_cents, server_order_id, payload_json, created_at, sync_status)
            VALUES (@SaleId, @Kind, @OriginalSaleId, @Number, @Series, @FiscalYear, @Sequence,
                @InvoiceType, @InstallationNumber, @ChainSequence, @Hash, @PreviousHash, @CashSessionId, @TpvUserId, @IssuedAt,
                @TotalCents, @ServerOrderId, @Json, @Now, 'PENDING')
            """,
            new
            {
                sale.SaleId,
                Kind = sale.Kind == SaleKind.Refund ? "REFUND" : "SALE",
                sale.OriginalSaleId,
                sale.Invoice.Number,
                sale.Invoice.Series,
                sale.Invoice.FiscalYear,
                sale.Invoice.Sequence,
                InvoiceType = sale.Invoice.Type.ToString(),
                sale.Verifactu.InstallationNumber,
                sale.Verifactu.ChainSequence,
                sale.Verifactu.Hash,
                sale.Verifactu.PreviousHash,
                sale.CashSessionId,
                sale.TpvUserId,
                IssuedAt = PosTime.ToIso(sale.IssuedAt),
                sale.TotalCents,
                sale.ServerOrderId,
                Json = payloadJson,
                Now = issuedAtIso
            },
            transaction: tx, cancellationToken: ct)).ConfigureAwait(false);

        // The upsert creates the counter on the first sale of a series and year and afterwards
        // overwrites last_sequence with this sale's sequence.
        await connection.ExecuteAsync(new CommandDefinition(
            """
            INSERT INTO invoice_counters (series, fiscal_year, last_sequence, updated_at) VALUES (@series, @fiscalYear, @sequence, @now)
            ON CONFLICT (series, fiscal_year) DO UPDATE SET last_sequence = excluded.last_sequence, updated_at = excluded.updated_at
            """,
            new { series = sale.Invoice.Series, fiscalYear = sale.Invoice.FiscalYear, sequence, now = issuedAtIso },
            transaction: tx, cancellationToken: ct)).ConfigureAwait(false);

        // Moving the chain head to this sale makes the next issuance link its previous hash to
        // this hash and compare its clock against this generated time.
        await connection.ExecuteAsync(new CommandDefinition(
            """
            INSERT INTO verifactu_chain (installation_number, last_chain_sequence, last_hash, last_generated_at, updated_at)
            VALUES (@InstallationNumber, @ChainSequence, @Hash, @GeneratedAtTz, @now)
            ON CONFLICT (installation_number) DO UPDATE SET last_chain_sequence = excluded.last_chain_sequence,
                last_hash = excluded.last_hash, last_generated_at = excluded.last_generated_at, updated_at = excluded.updated_at
            """,
            new
            {
                sale.Verifactu.InstallationNumber,
                sale.Verifactu.ChainSequence,
                sale.Verifactu.Hash,
                sale.Verifactu.GeneratedAtTz,
                now = issuedAtIso
            },
            transaction: tx, cancellationToken: ct)).ConfigureAwait(false);

        // Deleting the cart backup in the same transaction means a rollback brings it back
        // together with everything else.
        await connection.ExecuteAsync(new CommandDefinition(
            "DELETE FROM cart_backup WHERE charging_sale_id = @SaleId",
            new { sale.SaleId }, transaction: tx, cancellationToken: ct)).ConfigureAwait(false);

        // The audit entry uses REFUND_ISSUED or SALE_ISSUED and is rolled back along with the sale
        // if the issuance is not committed.
        await EventLog.WriteAsync(connection, tx, _clock, EventLevel.Info,
            sale.Kind == SaleKind.Refund ? "REFUND_ISSUED" : "SALE_ISSUED",
            $"{sale.Invoice.Number} total {VerifactuFormat.FormatAmount(sale.TotalCents)} (cadena {sale.Verifactu.ChainSequence})",
            null, ct).ConfigureAwait(false);

        return new IssuedSale(sale, payloadJson, AlreadyExisted: false);
    }

    /// <summary>
    /// Shared by both conflict queries; Code is mapped from last_error_code in sales and from code
    /// in numbering_blocks.
    /// </summary>
    private sealed class ConflictRow
    {
        public string InvoiceNumber { get; set; } = string.Empty;

        public string Code { get; set; } = string.Empty;
    }

    /// <summary>
    /// Holds the chain head of one installation; the row is absent before the first chained sale.
    /// </summary>
    private sealed class ChainRow
    {
        public long LastChainSequence { get; set; }

        public string? LastHash { get; set; }

        public string? LastGeneratedAt { get; set; }
    }

    /// <summary>Resultado de un reintento: la venta ya emitida. Confirmarlo no cambia nada.</summary>
    private sealed class AlreadyIssued(IssuedSale issued) : ISaleIssuance
    {
        /// <summary>
        /// No connection, transaction or lock is held here, so every member below completes without
        /// doing anything.
        /// </summary>
        public IssuedSale Issued { get; } = issued;

        public Task CommitAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;

        public Task CommitWithResultAsync(SaleResult result, CancellationToken cancellationToken = default) => Task.CompletedTask;

        public Task RollbackAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;

        public ValueTask DisposeAsync() => ValueTask.CompletedTask;
    }

    /// <summary>Venta recién emitida y persistida: la conexión y el bloqueo siguen abiertos hasta confirmar o deshacer. Sin confirmar, deshacer deja la cadena, el bloque y la cola exactamente como estaban.</summary>
    private sealed class PendingIssuance(
        SqliteConnection connection, SqliteTransaction tx, SemaphoreSlim gate, TimeProvider clock, IssuedSale issued)
        : ISaleIssuance
    {
        /// <summary>
        /// Set once by FinishAsync; it keeps the lock from being released twice, since a second
        /// Release on this one-slot SemaphoreSlim would throw SemaphoreFullException.
        /// </summary>
        private bool _finished;

        public IssuedSale Issued { get; } = issued;

        public async Task CommitAsync(CancellationToken cancellationToken = default)
        {
            // After commit, rollback or dispose, a further commit throws ObjectDisposedException.
            EnsureOpen();
            // If the commit throws, FinishAsync is skipped and the owner's DisposeAsync must still
            // roll back and release the lock.
            await tx.CommitAsync(cancellationToken).ConfigureAwait(false);
            await FinishAsync().ConfigureAwait(false);
        }

        public async Task CommitWithResultAsync(SaleResult result, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(result);
            EnsureOpen();

            // The result must belong to this sale, and a rejected result is refused, so that
            // result never commits.
            if (!string.Equals(result.SaleId, Issued.Sale.SaleId, StringComparison.Ordinal))
            {
                throw new ArgumentException("El resultado es de otra venta.", nameof(result));
            }

            if (result.Status == BatchItemStatus.Rejected)
            {
                throw new ArgumentException("Una venta rechazada no se confirma: usa RollbackAsync.", nameof(result));
            }

            // The attempt count and the applied result are written in the same transaction, so
            // they are committed or discarded together with the sale itself.
            await connection.ExecuteAsync(new CommandDefinition(
                "UPDATE sales SET attempts = attempts + 1, last_attempt_at = @now WHERE sale_id = @SaleId",
                new { result.SaleId, now = PosTime.ToIso(PosTime.LocalNow(clock)) }, transaction: tx, cancellationToken: cancellationToken)).ConfigureAwait(false);

            // El resultado se aplica dentro de la misma transacción.
            await SalesRepository.ApplyResultAsync(connection, tx, clock, result, cancellationToken).ConfigureAwait(false);

            await tx.CommitAsync(cancellationToken).ConfigureAwait(false);
            await FinishAsync().ConfigureAwait(false);
        }

        public async Task RollbackAsync(CancellationToken cancellationToken = default)
        {
            // Unlike the commits, a rollback after finishing quietly does nothing.
            if (_finished)
            {
                return;
            }

            await tx.RollbackAsync(cancellationToken).ConfigureAwait(false);
            await FinishAsync().ConfigureAwait(false);
        }

        public async ValueTask DisposeAsync()
        {
            if (!_finished)
            {
                try
                {
                    // An InvalidOperationException from the rollback is ignored, so the connection
                    // is still closed and the lock still released.
                    await tx.RollbackAsync().ConfigureAwait(false);
                }
                catch (InvalidOperationException)
                {
                }

                await FinishAsync().ConfigureAwait(false);
            }
        }

        private void EnsureOpen() => ObjectDisposedException.ThrowIf(_finished, this);

        /// <summary>
        /// The flag is set first; the lock is released last, after the transaction and connection
        /// are disposed, so the next issuer for this file starts only once this connection is
        /// closed.
        /// </summary>
        private async Task FinishAsync()
        {
            _finished = true;
            await tx.DisposeAsync().ConfigureAwait(false);
            await connection.DisposeAsync().ConfigureAwait(false);
            gate.Release();
        }
    }
}
