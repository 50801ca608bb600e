namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Heartbeat payload (contract §3.7). Server emits this every 5 s
/// so the kiosk's `ConnectionWatchdog` can tell a live-but-quiet
/// connection apart from a dead TCP one without resorting to
/// `ping`/`pong` JSON-RPC primitives (the SignalR pipe does not
/// surface those).
/// </summary>
public sealed record PingPayload
{
    /// <summary>
    /// Server clock at emit time; a missing value fails deserialization because the property is
    /// required.
    /// </summary>
    public required DateTimeOffset ServerTime { get; init; }
}
