/*
 * Stores the catalog JSON received from the API in row 1 of catalog, with its ETag and fetch time,
 * and returns it as a CatalogSnapshot. SaveAsync parses the JSON first and rejects a catalog whose
 * terminal id differs from the one already stored in device. It then upserts the catalog row and
 * copies the restaurant's Cif, legal name and name into device, in one transaction. GetAsync does
 * not parse the JSON; the snapshot parses it on first use.
 */
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Contract;
using Dapper;

namespace ElbeVio.Pos.Data.Storage;

public sealed class CatalogStore : ICatalogStore
{
    private readonly IPosDatabase _database;
    private readonly TimeProvider _clock;

    public CatalogStore(IPosDatabase database, TimeProvider clock)
    {
        _database = database;
        _clock = clock;
    }

    public async Task<CatalogSnapshot?> GetAsync(CancellationToken cancellationToken = default)
    {
        await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
        const string sql = "SELECT etag AS Etag, json AS Json, fetched_at AS FetchedAt FROM catalog WHERE id = 1";
        var row = await connection.QuerySingleOrDefaultAsync<CatalogRow>(
            new CommandDefinition(sql, cancellationToken: cancellationToken)).ConfigureAwait(false);

        // fetched_at is stored as ISO text and parsed back here, while the JSON is handed over
        // exactly as stored.
        return row is null ? null : new CatalogSnapshot(row.Etag, row.Json, PosTime.ParseIso(row.FetchedAt));
    }

    public async Task SaveAsync(string etag, string json, CancellationToken cancellationToken = default)
    {
        // Parsing happens before any connection is opened, so an exception from it leaves the
        // database untouched.
        ArgumentException.ThrowIfNullOrEmpty(etag);
        var catalog = PosJson.Deserialize<CatalogResponse>(json);

        await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var tx = connection.BeginTransaction();

        // Tolerancia: un catálogo de otro TPV no se carga en éste.
        const string terminalSql = "SELECT terminal_id FROM device WHERE id = 1";
        var storedTerminal = await connection.QuerySingleOrDefaultAsync<string?>(
            new CommandDefinition(terminalSql, transaction: tx, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // A null stored terminal, because the device row or its value is absent, accepts any
        // catalog. Otherwise the ids must match ordinally, so case differs counts as a mismatch.
        // Throwing here disposes the uncommitted transaction, so neither table changes.
        if (storedTerminal is not null && !string.Equals(storedTerminal, catalog.Terminal.Id, StringComparison.Ordinal))
        {
            throw new PosException("CATALOG_TERMINAL_MISMATCH", "El catálogo recibido es de otro terminal.");
        }

        const string catalogSql = """
                                  INSERT INTO catalog (id, etag, json, generated_at, fetched_at) VALUES (1, @etag, @json, @generatedAt, @fetchedAt)
                                  ON CONFLICT (id) DO UPDATE SET etag = excluded.etag, json = excluded.json,
                                      generated_at = excluded.generated_at, fetched_at = excluded.fetched_at
                                  """;
        // The raw JSON is stored as received. generated_at comes from the catalog, and fetched_at
        // is the local time of this save.
        await connection.ExecuteAsync(new CommandDefinition(catalogSql, new
        {
            etag,
            json,
            generatedAt = PosTime.ToIso(catalog.GeneratedAt),
            fetchedAt = PosTime.ToIso(PosTime.LocalNow(_clock))
        }, tx, cancellationToken: cancellationToken)).ConfigureAwait(false);

        // Only row 1 is updated. If device has no such row, zero rows change and no error is
        // raised.
        const string deviceSql = "UPDATE device SET cif = @cif, legal_name = @legalName, restaurant_name = @name WHERE id = 1";
        await connection.ExecuteAsync(new CommandDefinition(deviceSql, new
        {
            cif = catalog.Restaurant.Cif,
            legalName = catalog.Restaurant.LegalName,
            name = catalog.Restaurant.Name
        }, tx, cancellationToken: cancellationToken)).ConfigureAwait(false);

        await tx.CommitAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// FetchedAt stays as text because GetAsync converts it with PosTime.ParseIso.
    /// </summary>
    private sealed class CatalogRow
    {
        public string Etag { get; set; } = string.Empty;

        public string Json { get; set; } = string.Empty;

        public string FetchedAt { get; set; } = string.Empty;
    }
}
