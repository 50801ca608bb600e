namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Opaque rejection tokens for the <c>/status</c> endpoint (see <see cref="OrderStatusActions"/>).
/// </summary>
public static class OrderStatusRejectionReasons
{
    /// <summary>
    /// Returned when an action is refused by /status; clients branch on these tokens.
    /// </summary>
    public const string InvalidTransition = "INVALID_TRANSITION";
    public const string Unpaid = "UNPAID";
    public const string Paid = "PAID";
    public const string PaidOnline = "PAID_ONLINE";
    public const string OnlinePaymentPending = "ONLINE_PAYMENT_PENDING";
}
