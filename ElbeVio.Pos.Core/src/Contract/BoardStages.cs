namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Kitchen-board stage keys accepted by <c>PATCH /api/tpv/orders/{id}/kitchen-stage</c>
/// (<see cref="OrderStageRequest.Stage"/>) and dual-written to <c>users.tpv_kitchen_stage</c>
/// on <c>POST /api/devices/heartbeat</c> (<see cref="HeartbeatRequest.KitchenStage"/>).
/// </summary>
public static class BoardStages
{
    /// <summary>
    /// Values are wire tokens; renaming any breaks existing stored stages and requests.
    /// </summary>
    public const string New = "NEW";
    public const string Account = "ACCOUNT";
    public const string Preparing = "PREPARING";
    public const string Ready = "READY";
    public const string OutForDelivery = "OUT_FOR_DELIVERY";
    /// <summary>
    /// Stage keys are uppercase; a lowercase value is a different token.
    /// </summary>
    public const string Closed = "CLOSED";
}
