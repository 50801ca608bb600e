namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Result of <c>POST /pos/orders/{orderId}/cancel</c> (contract §3.4).
/// Carries the updated order projection plus — when the order was
/// paid — the authoritative refund breakdown the cashier screen must
/// display.
/// </summary>
public sealed record CancelOrderResponse
{
    /// <summary>Updated order projection. Carries the new <see cref="OpenOrder.Status"/> ('CANCELLED') and bumped <see cref="OpenOrder.Version"/>.</summary>
    public required OpenOrder Order { get; init; }

    /// <summary>'CANCELLED' on first success; 'NO_OP' on idempotent replay where the order was already cancelled.</summary>
    public required string Result { get; init; }

    /// <summary>
    /// Server-computed refund breakdown. <c>null</c> when the order
    /// was unpaid (nothing to refund). <see cref="RefundSummary.TotalCents"/>
    /// may be zero while still being non-null when the refund was
    /// fully paid with a method that contributes 0 to each bucket
    /// (uncommon, but the server reports it consistently).
    /// </summary>
    public RefundSummary? Refund { get; init; }

    /// <summary>
    /// True when the original payment at least partially covered the
    /// order AND the original method was an online provider. Lets
    /// the cashier screen switch the messaging from "hand cash back"
    /// to "the customer's card will be rolled back by the TPV".
    /// </summary>
    public bool OnlinePaymentToRefund { get; init; }

    /// <summary>True when the <c>clientRequestId</c> matched a prior successful cancellation — body is the original response replayed verbatim.</summary>
    public bool Duplicate { get; init; }

    /// <summary>
    /// Server clock when the cancellation was answered, so the kiosk can time-stamp the result
    /// without trusting its own clock. On a duplicate replay the body is the original response, so
    /// this reflects the first call rather than the retry. Refund stays null for unpaid orders, and
    /// a non-null refund may still carry zero totals.
    /// </summary>
    public required DateTimeOffset ServerTime { get; init; }
}
