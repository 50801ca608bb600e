namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Known <c>OrderActionRequest.Action</c> values for the <c>/status</c> endpoint.
/// ACCEPT/READY/OUT_FOR_DELIVERY/DELIVERED/REJECT drive
/// <c>tpv_orders_live.status</c>/<c>kitchen_stage</c> (see <see cref="BoardStages"/>).
/// </summary>
public static class OrderStatusActions
{
    /// <summary>
    /// Tokens must match what the /status endpoint accepts; each drives status and kitchen_stage.
    /// </summary>
    public const string Accept = "ACCEPT";
    public const string Ready = "READY";
    public const string OutForDelivery = "OUT_FOR_DELIVERY";
    public const string Delivered = "DELIVERED";
    public const string Reject = "REJECT";
}
