namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Per-order kitchen-chip vocabulary (<c>TpvOrderLive.KitchenStatus</c> and
/// the matching <c>orders.kitchen_status</c> column).
/// </summary>
public static class KitchenStatuses
{
    /// <summary>
    /// Uppercase tokens shared with the orders.kitchen_status column, so values must match stored
    /// data.
    /// </summary>
    public const string None = "NONE";
    public const string NotSent = "NOT_SENT";
    public const string Partial = "PARTIAL";
    public const string Sent = "SENT";
    public const string Ready = "READY";
}
