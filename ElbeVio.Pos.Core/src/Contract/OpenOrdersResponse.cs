namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Response of <c>GET /pos/orders/open</c> (contract §3.3). Shape
/// matches the server spec exactly — comment on field types if the
/// server ever diverges.
/// </summary>
public sealed record OpenOrdersResponse
{
    /// <summary>
    /// Both lists default to empty so a reply that omits either one yields an empty list rather
    /// than null.
    /// </summary>
    public IReadOnlyList<OpenOrder> Orders { get; init; } = [];
    public IReadOnlyList<OpenOrder> BoardOrders { get; init; } = [];

    /// <summary>
    /// Server clock at response time. Used by the kiosk to expire
    /// pending items (`pendingUntil &lt; serverTime`) without trusting
    /// its own clock.
    /// </summary>
    public required DateTimeOffset ServerTime { get; init; }
}
