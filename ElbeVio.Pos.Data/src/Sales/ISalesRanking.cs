namespace ElbeVio.Pos.Data.Sales;

/// <summary>
/// Agregaciones de ventas para el ranking local del mostrador (PV1-23).
/// </summary>
public interface ISalesRanking
{
    /// <summary>
    /// Ranks products sold from since onward, returning at most limit entries.
    /// </summary>
    Task<IReadOnlyList<ProductSalesRank>> TopProductsAsync(
        DateTimeOffset since,
        int limit,
        CancellationToken cancellationToken = default);
}
