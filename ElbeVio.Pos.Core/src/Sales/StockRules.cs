namespace ElbeVio.Pos.Core.Sales;

/// <summary>
/// Stock rules: how many units a sale can still put on a product and
/// whether adding one more should raise a warning. The figures are
/// computed by the TPV from the snapshot; the reference merely interprets
/// them.
/// </summary>
public static class StockRules
{
    /// <summary>Threshold applied when a product makes no alert of its own.</summary>
    public const int DefaultLowThreshold = 5;

    /// <summary>
    /// how many units are still available, taking into account what
    /// the ticket being built already contains. Descends through zero; the caller
    /// can tell how much is missing without a second query.
    /// </summary>
    /// <remarks>
    /// Fractional stock is floored to whole units: a sale counts whole
    /// articles, and a half-unit answer on the screen is worse than a
    /// conservative one.
    /// </remarks>
    public static long Remaining(double stockQuantity, int inTicket) =>
        (long)Math.Floor(stockQuantity) - Math.Max(0, inTicket);

    /// <summary>How the product's stock is qualified as "low stock" or "exhausted".</summary>
    /// <param name="stockQuantity">Quantity of Stock.</param>
    /// <param name="lowStockAlert">Low Stock Alert.</param>
    /// <param name="inTicket">In Ticket.</param>
    public static StockLevel Level(double? stockQuantity, double? lowStockAlert, int inTicket)
    {
        if (stockQuantity is not { } stock)
        {
            return StockLevel.Untracked;
        }

        var remaining = Remaining(stock, inTicket);
        // Zero or less means out, which includes a ticket already holding more than the stock.
        if (remaining <= 0)
        {
            return StockLevel.Out;
        }

        // A missing, zero or negative alert falls back to DefaultLowThreshold; a fractional alert
        // is floored, so 2.9 means low at 2 or fewer.
        var threshold = lowStockAlert is > 0 ? Math.Floor(lowStockAlert.Value) : DefaultLowThreshold;
        return remaining <= threshold ? StockLevel.Low : StockLevel.Ok;
    }

    /// <summary>
    /// What to do when the cashier taps a product: whether it fits,
    /// or whether a shortage calls for a warning or, for fresh products,
    /// a confirmation.
    /// </summary>
    /// <param name="stockQuantity">Quantity of Stock.</param>
    /// <param name="inTicket">In Ticket.</param>
    /// <param name="isFresh">Whether Fresh is active.</param>
    /// <param name="adding">Number of units being added.</param>
    public static StockDecision Decide(double? stockQuantity, int inTicket, bool isFresh, int adding = 1)
    {
        // Untracked stock (null) always allows. The check is about whether the new units fit:
        // stock 5 with 4 in the ticket allows 1 unit but not 2.
        if (stockQuantity is { } stock && Remaining(stock, inTicket) < adding)
        {
            // Fresh products need an explicit confirmation; the rest only warn, and neither blocks
            // the sale here.
            return isFresh ? StockDecision.Confirm : StockDecision.Warn;
        }

        return StockDecision.Allow;
    }
}
