namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Response for <c>POST /api/v1/pos/orders/{id}/update-status</c>.
/// </summary>
public sealed record UpdateOrderStatusResponse
{
    /// <summary>
    /// Required, so every status reply carries the full order after the change, not only an
    /// acknowledgement.
    /// </summary>
    public required OpenOrder Order { get; init; }

    /// <summary>RFC 3339 UTC instant — re-stamped AFTER the status
    /// mutation lands (the status change is itself an order edit).</summary>
    public required string Version { get; init; }

    /// <summary>True when the row is in the Slim
    /// <c>order_status_idempotency</c> cache.</summary>
    public bool Duplicate { get; init; }

    /// <summary>
    /// Typed DateTimeOffset, unlike Version which stays a string, so the version token is passed
    /// back exactly as received.
    /// </summary>
    public required System.DateTimeOffset ServerTime { get; init; }
}
