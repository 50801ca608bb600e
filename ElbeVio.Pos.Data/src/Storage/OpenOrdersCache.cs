using ElbeVio.Pos.Core;
using Dapper;
using Microsoft.Data.Sqlite;

namespace ElbeVio.Pos.Data.Storage;

/// <summary>One stored open-orders list. <paramref name="FetchedAt"/> is the local instant it
/// was written; <paramref name="ServerTime"/> is what the backend stamped in the body.</summary>
public sealed record OpenOrdersCacheEntry(string Json, DateTimeOffset FetchedAt, DateTimeOffset ServerTime);

/// <summary>Read access to the open-orders cache. The item carousel reads via this; the Data
/// project's own <see cref="OpenOrdersCache"/> implements it alongside the writing side.</summary>
public interface IOpenOrdersCacheReader
{
    Task<OpenOrdersCacheEntry?> GetAsync(CancellationToken cancellationToken = default);
}

/// <summary>The open-orders cache (design.md §5.8): a single-row key/value used as a stale
/// fallback for the item carousel when the server is unreachable.</summary>
public interface IOpenOrdersCache : IOpenOrdersCacheReader
{
    /// <summary>Replaces the cached list with <paramref name="json"/> — minted at
    /// <paramref name="serverTime"/> on the server, stamped locally at the moment of storage.</summary>
    Task SaveAsync(string json, DateTimeOffset serverTime, CancellationToken cancellationToken = default);
}

/// <summary>Dapper-backed <see cref="IOpenOrdersCache"/>: a single-row table (<c>id = 1</c>)
/// upserted on save. Raw JSON is stored as-is, untouched — the carousel re-parses it offline.</summary>
public sealed class OpenOrdersCache : IOpenOrdersCache
{
    private IPosDatabase db;
    private TimeProvider clock;

    public OpenOrdersCache(IPosDatabase database, TimeProvider clock) { db = database; this.clock = clock; }

    /// <summary>
    /// Returns the single cached entry, or null when nothing has been saved.
    /// </summary>
    public async Task<OpenOrdersCacheEntry?> GetAsync(CancellationToken cancellationToken = default)
    {
        await using SqliteConnection connection = await db.OpenAsync(cancellationToken).ConfigureAwait(false);
        Row? row = await connection.QuerySingleOrDefaultAsync<Row>(new CommandDefinition(
            "SELECT json AS Json, fetched_at AS FetchedAt, server_time AS ServerTime FROM open_orders_cache WHERE id = 1",
            cancellationToken: cancellationToken)).ConfigureAwait(false);
        // A missing row means nothing has been saved yet; callers get null rather than an empty
        // list. Both stamps are parsed back with PosTime.ParseIso, so they must have been written
        // with PosTime.ToIso.
        return row is null ? null : new OpenOrdersCacheEntry(row.Json, PosTime.ParseIso(row.FetchedAt), PosTime.ParseIso(row.ServerTime));
    }

    /// <summary>
    /// FetchedAt is taken from the injected clock at the moment of writing, not from the caller, so
    /// it reflects when this terminal stored the list; serverTime is kept separately as supplied.
    /// </summary>
    public async Task SaveAsync(string json, DateTimeOffset serverTime, CancellationToken cancellationToken = default)
    {
        // An empty body is refused so a stored entry always holds some text for the carousel to
        // re-parse.
        ArgumentException.ThrowIfNullOrEmpty(json);
        await using SqliteConnection connection = await db.OpenAsync(cancellationToken).ConfigureAwait(false);
        // The upsert on the fixed id 1 keeps the table at one row: a second save overwrites json
        // and both stamps together instead of adding a row.
        await connection.ExecuteAsync(new CommandDefinition(
            """
            INSERT INTO open_orders_cache (id, json, fetched_at, server_time) VALUES (1, @json, @fetchedAt, @serverTime)
            ON CONFLICT (id) DO UPDATE SET json = excluded.json, fetched_at = excluded.fetched_at, server_time = excluded.server_time
            """,
            new { json, fetchedAt = PosTime.ToIso(PosTime.LocalNow(clock)), serverTime = PosTime.ToIso(serverTime) },
            cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    /// <summary>
    /// Dapper target for the SELECT aliases; the stamps stay as ISO text here and are parsed in
    /// GetAsync.
    /// </summary>
    private sealed class Row
    {
        public string Json { get; set; } = string.Empty;
        public string FetchedAt { get; set; } = string.Empty;
        public string ServerTime { get; set; } = string.Empty;
    }
}
