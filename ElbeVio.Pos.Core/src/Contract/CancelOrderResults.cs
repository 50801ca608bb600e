namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Result vocabulary for a whole-sale cancel/refund: <c>POST /onlinesale/{id}/cancel/</c>,
/// <c>CancelOrderResponse.Result</c>. The sale is refunded if it had gone through
/// (<c>Result</c> = <c>REFUNDED</c>), else it is cancelled (<c>Result</c> = <c>CANCELLED</c>).
/// </summary>
public static class CancelOrderResults
{
    /// <summary>
    /// Exactly one of these two is returned per cancel, depending on whether the sale had gone
    /// through.
    /// </summary>
    public const string Cancelled = "CANCELLED";
    public const string Refunded = "REFUNDED";
}
