using ElbeVio.Pos.Core;
using ElbeVio.Pos.Data.Storage;
using Dapper;

namespace ElbeVio.Pos.Data.Sales;

/// <summary>A product and the quantity sold of it over some period.</summary>
/// <param name="ProductId">The product's id.</param>
/// <param name="Quantity">How many were sold.</param>
public sealed record ProductSalesRank(string ProductId, long Quantity);

/// <summary>Reports derived from the sales stored on the device.</summary>
/// <remarks>
/// The sales live in the <c>sales</c> table (<c>payload_json</c> /<c>issued_at</c>); a sale's
/// lines live inside its payload. The report runs in that same database.
/// </remarks>
public sealed class SalesRanking : ISalesRanking
{
    private readonly IPosDatabase _database;

    /// <summary>Creates the ranking over the given database.</summary>
    public SalesRanking(IPosDatabase database) => _database = database;

    /// <summary>
    /// The products with the highest quantity sold in the sales issued since
    /// <paramref name="since"/>, best first, at most <paramref name="limit"/> — ties broken by product id,
    /// so the order is stable. Products whose summed quantity is not positive are left out.
    /// </summary>
    public async Task<IReadOnlyList<ProductSalesRank>> TopProductsAsync(
        DateTimeOffset since, int limit, CancellationToken cancellationToken = default)
    {
        // A zero or negative limit returns an empty list without opening a connection.
        if (limit <= 0)
            return Array.Empty<ProductSalesRank>();

        // The connection is disposed when the method returns, after the rows have been read and
        // copied into the list.
        await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);

        // One row per line across every qualifying sale, summed per product.
        const string sql = """
                SELECT json_extract(l.value, '$.productId') AS ProductId,
                       SUM(CAST(json_extract(l.value, '$.quantity') AS INTEGER)) AS Quantity
                FROM sales s, json_each(s.payload_json, '$.lines') l
                WHERE s.issued_at >= @since
                  AND json_extract(l.value, '$.productId') IS NOT NULL
                GROUP BY 1
                HAVING Quantity > 0
                ORDER BY Quantity DESC, ProductId
                LIMIT @limit
                """;

        // A line missing the product id is not counted.

        var rows = await connection.QueryAsync<Row>(
            new CommandDefinition(sql,
                new { since = PosTime.ToIso(since), limit },
                cancellationToken: cancellationToken)).ConfigureAwait(false);

        // Dapper maps columns to Row by the SQL aliases ProductId and Quantity, so renaming either
        // alias or property leaves the value at its default.
        return rows.Select(r => new ProductSalesRank(r.ProductId, r.Quantity)).ToList();
    }

    /// <summary>
    /// Column types: the summed quantity comes back as an integer, so it is held in a long.
    /// </summary>
    private sealed class Row
    {
        /// <summary>
        /// The query excludes lines without a product id, so this default is never used for a
        /// returned row.
        /// </summary>
        public string ProductId { get; set; } = string.Empty;

        public long Quantity { get; set; }
    }
}
