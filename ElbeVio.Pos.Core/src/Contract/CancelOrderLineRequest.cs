namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// TPV-driven item-line cancellation (contract §3.4b).
/// </summary>
public sealed record CancelOrderLineRequest
{
    /// <summary>UID of the TPV employee performing the cancellation (for audit).</summary>
    public required string TpvUserId { get; init; }

    /// <summary>Idempotency key. Server short-circuits on a repeat.</summary>
    public required string ClientRequestId { get; init; }

    /// <summary>
    /// Structured reason. Recommended values: <c>CUSTOMER_REMOVED</c>,
    /// <c>OUT_OF_STOCK</c>, <c>KITCHEN_ERROR</c>, <c>OTHER</c>.
    /// </summary>
    public required string Reason { get; init; }

    /// <summary>
    /// Null = cancel entire line. Non-null = reduce quantity by this
    /// amount — server reduces or cancels entirely based on remaining qty.
    /// </summary>
    public int? Quantity { get; init; }

    /// <summary>Optimistic concurrency — server returns 409 on mismatch.</summary>
    public string? ExpectedVersion { get; init; }
}
