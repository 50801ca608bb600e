namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Result of a single order line cancellation: the refreshed <see
/// cref="OpenOrder"/> (which may have transitioned to CLOSED if this
/// was its last un-canceled, un-refunded active line), the per-order
/// <see cref="RefundSummary"/> that accounts for both this cancel and
/// any earlier ones, and a couple of flags the caller uses to decide
/// whether to surface a cash-refund prompt + chevron-recalc follow-up.
/// </summary>
public sealed record CancelOrderLineResponse
{
    /// <summary>The refreshed order snapshot. <c>Order.Status</c> equals <c>"CLOSED"</c> when this was the last un-canceled, un-refunded active line.</summary>
    public required OpenOrder Order { get; init; }
    /// <summary>The line's <c>item_id</c>, echoed back so peers reconciling concurrent cancels by snapshot can correlate without a separate request lookup.</summary>
    public required string ItemId { get; init; }
    /// <summary>Order-level aggregates after this cancel (including any prior cancels).</summary>
    public required RefundSummary Refund { get; init; }
    /// <summary>If <c>true</c>, the original online charge for this order still needs a refund — the caller surfaces a cash-refund prompt.</summary>
    public bool OnlinePaymentToRefund { get; init; }
    /// <summary>If <c>true</c>, this line was already cancelled before this call landed; the response carries the unchanged snapshot.</summary>
    public bool Duplicate { get; init; }
    /// <summary>Wall-clock time on the venue service at the moment the response was built; used to compute the clock offset on the caller.</summary>
    public required System.DateTimeOffset ServerTime { get; init; }
    /// <summary>Quantity on the cancelled line at the time of this call. Zero when <c>Duplicate</c> is <c>true</c>.</summary>
    public int LineQuantity { get; init; }
    /// <summary>Aggregate <c>refundedQuantity</c> on the cancelled line after this call. Zero when <c>Duplicate</c> is <c>true</c>.</summary>
    public int RefundedQuantity { get; init; }
}
