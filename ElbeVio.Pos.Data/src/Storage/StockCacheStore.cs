/*
 * Persists one cached stock response per kind in the stock_cache table. GetAsync reads that row
 * back, SaveAsync inserts or replaces it with a new body and ETag, and TouchAsync only refreshes
 * its two timestamps when the server confirmed the stored ETag is still current. Every call opens
 * its own connection through IPosDatabase and disposes it before returning. FetchedAt always comes
 * from the injected TimeProvider, while ServerTime is whatever the caller passes in.
 */
using ElbeVio.Pos.Core;
using Dapper;

namespace ElbeVio.Pos.Data.Storage;

/// <summary>Lee y escribe el cache de existencias en <c>stock_cache</c>.</summary>
public sealed class StockCacheStore : IStockCacheStore
{
    private readonly IPosDatabase _database;
    private readonly TimeProvider _clock;

    public StockCacheStore(IPosDatabase database, TimeProvider clock)
    {
        _database = database;
        _clock = clock;
    }

    public async Task<StockCacheEntry?> GetAsync(string kind, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(kind);

        var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
        // The connection is disposed asynchronously when the method ends, and
        // ConfigureAwait(false) also applies to that disposal.
        await using var _ = connection.ConfigureAwait(false);
        // The column aliases match Row's property names so Dapper can map them. ON CONFLICT (kind)
        // below needs kind to be unique, so at most one row comes back, and no row yields null.
        var row = await connection.QuerySingleOrDefaultAsync<Row>(new CommandDefinition("""
            SELECT kind AS Kind, etag AS Etag, json AS Json, fetched_at AS FetchedAt, server_time AS ServerTime FROM stock_cache WHERE kind = @kind
            """, new { kind }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        return row is null
            ? null
            : new StockCacheEntry(row.Kind, row.Etag!, row.Json,
                PosTime.ParseIso(row.FetchedAt), PosTime.ParseIso(row.ServerTime));
    }

    public async Task SaveAsync(
        string kind,
        string etag,
        string json,
        DateTimeOffset serverTime,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(kind);
        ArgumentException.ThrowIfNullOrEmpty(json);

        var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var _ = connection.ConfigureAwait(false);
        // This is an upsert. The first save for a kind inserts a row, and a later save overwrites
        // the etag, the body and both times from the excluded pseudo-row.
        await connection.ExecuteAsync(new CommandDefinition("""
            INSERT INTO stock_cache (kind, etag, json, fetched_at, server_time) VALUES (@kind, @etag, @json, @fetchedAt, @serverTime)
            ON CONFLICT (kind) DO UPDATE SET etag = excluded.etag, json = excluded.json,
                fetched_at = excluded.fetched_at, server_time = excluded.server_time
            """, new
        {
            kind,
            etag,
            json,
            fetchedAt = PosTime.ToIso(PosTime.LocalNow(_clock)),
            serverTime = PosTime.ToIso(serverTime)
        }, cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    /// <summary>
    /// Renueva la hora guardada porque el ETag siguio vigente. No toca el cuerpo.
    /// </summary>
    public async Task TouchAsync(string kind, DateTimeOffset serverTime, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(kind);

        var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var _ = connection.ConfigureAwait(false);
        // If no row exists for this kind, the update affects nothing and raises no error, so a
        // touch only has an effect after a save.
        await connection.ExecuteAsync(new CommandDefinition("""
            UPDATE stock_cache SET fetched_at = @fetchedAt, server_time = @serverTime WHERE kind = @kind
            """, new
        {
            kind,
            fetchedAt = PosTime.ToIso(PosTime.LocalNow(_clock)),
            serverTime = PosTime.ToIso(serverTime)
        }, cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    /// <summary>
    /// The timestamps stay as ISO text here and become DateTimeOffset only when the entry is built.
    /// </summary>
    private sealed class Row
    {
        public string Kind { get; set; } = string.Empty;

        public string? Etag { get; set; }

        public string Json { get; set; } = string.Empty;

        public string FetchedAt { get; set; } = string.Empty;

        public string ServerTime { get; set; } = string.Empty;
    }
}
