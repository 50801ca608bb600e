using ElbeVio.Pos.Core;
using Dapper;
using Microsoft.Data.Sqlite;

namespace ElbeVio.Pos.Data.Storage;

/// <summary>How many offline writes are still queued — surfaced in the sync indicator, and used
/// by the shell to confirm before signing out while the outbox is non-empty (design.md
/// §5.3/§5.5). Rejected rows are left out of <see cref="Pending"/>: they will never send, and
/// counting them forever would wedge the sign-out affordance shut.</summary>
public sealed record OutboxCounts(int PendingSales, int PendingCash, int RejectedSales, int RejectedCash)
{
    /// <summary>
    /// Example: 2 pending sales and 1 pending cash event give Pending 3, however many rows are
    /// rejected.
    /// </summary>
    public int Pending => PendingSales + PendingCash;
}

/// <summary>Read-mostly queries over the outbox tables (design.md §5.3).</summary>
public interface IOutboxStatus
{
    /// <summary>Pending (incl. <c>SENDING</c>) and rejected row counts per kind.</summary>
    Task<OutboxCounts> GetCountsAsync(CancellationToken cancellationToken = default);

    /// <summary>The newest <c>synced_at</c> across sales and cash events, or null when nothing
    /// has ever synced — shown on the sync indicator as "last synced".</summary>
    Task<DateTimeOffset?> GetLastSyncedAtAsync(CancellationToken cancellationToken = default);

    /// <summary>Clears the retry delay of pending rows whose last error is one of the given codes,
    /// so the next pass takes them at once. Returns how many were cleared.</summary>
    Task<int> ClearRetryDelayAsync(IReadOnlyCollection<string> lastErrorCodes, CancellationToken cancellationToken = default);
}

/// <inheritdoc cref="IOutboxStatus"/>
public sealed class OutboxStatus : IOutboxStatus
{
    private IPosDatabase db;

    public OutboxStatus(IPosDatabase database) { db = database; }

    public async Task<OutboxCounts> GetCountsAsync(CancellationToken cancellationToken = default)
    {
        await using SqliteConnection connection = await db.OpenAsync(cancellationToken).ConfigureAwait(false);
        // One statement with four scalar subqueries always yields exactly one row, which is why
        // QuerySingleAsync is used. SENDING rows count as pending because they have not yet been
        // confirmed.
        CountsRow row = await connection.QuerySingleAsync<CountsRow>(new CommandDefinition(
            """
            SELECT
              (SELECT COUNT(*) FROM sales WHERE sync_status IN ('PENDING','SENDING')) AS PendingSales,
              (SELECT COUNT(*) FROM cash_events WHERE sync_status IN ('PENDING','SENDING')) AS PendingCash,
              (SELECT COUNT(*) FROM sales WHERE sync_status = 'REJECTED') AS RejectedSales,
              (SELECT COUNT(*) FROM cash_events WHERE sync_status = 'REJECTED') AS RejectedCash
            """,
            cancellationToken: cancellationToken)).ConfigureAwait(false);
        // COUNT(*) comes back as a SQLite integer (long); the casts assume each count fits in an
        // int.
        return new OutboxCounts((int)row.PendingSales, (int)row.PendingCash, (int)row.RejectedSales, (int)row.RejectedCash);
    }

    public async Task<DateTimeOffset?> GetLastSyncedAtAsync(CancellationToken cancellationToken = default)
    {
        await using SqliteConnection connection = await db.OpenAsync(cancellationToken).ConfigureAwait(false);
        // `synced_at` holds ISO strings (`PosTime.ToIso`), not SQLite datetime text, so
        // `MAX()` over SQL can't order them — fetch every stamp and parse in C#.
        IEnumerable<string> stamps = await connection.QueryAsync<string>(new CommandDefinition(
            "SELECT synced_at FROM sales WHERE synced_at IS NOT NULL\nUNION ALL\nSELECT synced_at FROM cash_events WHERE synced_at IS NOT NULL",
            cancellationToken: cancellationToken)).ConfigureAwait(false);
        DateTimeOffset newest = default;
        bool seen = false;
        foreach (string stamp in stamps)
        {
            // Stamps that fail to parse are skipped rather than thrown on, so one bad row cannot
            // hide the last-synced time.
            if (!PosTime.TryParseIso(stamp, out DateTimeOffset parsed)) { continue; }
            // The seen flag, not a comparison with default, marks the first valid stamp, so any
            // parsed value wins over the placeholder.
            if (!seen || parsed > newest) { newest = parsed; seen = true; }
        }
        // Null when no row has a parseable stamp, including when both tables have none at all.
        return seen ? newest : null;
    }

    /// <summary>Clears the outbox retry backoff on every <c>PENDING</c> row whose last error
    /// code is one of <paramref name="lastErrorCodes"/>, so the next drain attempts them
    /// immediately. Rejected rows are left alone (still terminal). Returns the number of
    /// rows cleared (design.md §5.3).</summary>
    public async Task<int> ClearRetryDelayAsync(
        IReadOnlyCollection<string> lastErrorCodes,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(lastErrorCodes);
        // An empty list returns 0 before opening a connection; Dapper would otherwise expand IN
        // @codes over no values.
        if (lastErrorCodes.Count == 0) { return 0; }

        await using SqliteConnection connection = await db.OpenAsync(cancellationToken).ConfigureAwait(false);
        // Both updates share one transaction, so sales and cash events are cleared together or not
        // at all.
        await using SqliteTransaction tx = connection.BeginTransaction();
        // Moving next_attempt_at to NULL makes the row eligible immediately.
        int sales = await connection.ExecuteAsync(new CommandDefinition(
            "UPDATE sales SET next_attempt_at = NULL\n WHERE sync_status = 'PENDING' AND next_attempt_at IS NOT NULL AND last_error_code IN @codes",
            new { codes = lastErrorCodes }, transaction: tx, cancellationToken: cancellationToken)).ConfigureAwait(false);
        int cash = await connection.ExecuteAsync(new CommandDefinition(
            "UPDATE cash_events SET next_attempt_at = NULL\n WHERE sync_status = 'PENDING' AND next_attempt_at IS NOT NULL AND last_error_code IN @codes",
            new { codes = lastErrorCodes }, transaction: tx, cancellationToken: cancellationToken)).ConfigureAwait(false);
        await tx.CommitAsync(cancellationToken).ConfigureAwait(false);
        // The total across both tables; rows already without a delay are excluded by the WHERE and
        // not counted.
        return sales + cash;
    }

    private sealed class CountsRow
    {
        public long PendingSales { get; set; }
        public long PendingCash { get; set; }
        public long RejectedSales { get; set; }
        public long RejectedCash { get; set; }
    }
}
