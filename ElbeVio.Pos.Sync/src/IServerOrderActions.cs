using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Sync;

/// <summary>
/// Post-PAID management of a server fast-pay order (direction-calls.md §D3 — the
/// server's own checkout surface): cancel the order / a line (these REVERSE an
/// already-issued sale — cash refunded, void-invoice chain) and re-print
/// (kitchen reprint / invoice duplicate). Direct-online calls, no runtime
/// offline queue (the <see cref="IOrderStatusService"/> shape) — a failed action
/// surfaces as an error inside the panel, retryable in place.
/// </summary>
public interface IServerOrderActions
{
    /// <returns><see cref="CancelOrderResponse"/> — n=0 with refund 0 when the
    /// order was already cancelled (idempotent).</returns>
    /// <exception cref="Http.ServerApiException">
    /// ORDER_TERMINAL / BAD_REQUEST / NOT_FOUND / AUTH_FAILED.
    /// </exception>
    Task<CancelOrderResponse> CancelOrderAsync(string orderId, CancelOrderRequest request, CancellationToken ct = default);

    /// <note>Not valid on a fast-pay order — use <see cref="CancelOrderAsync"/> (the
    /// server rejects it with BAD_REQUEST for closed orders).</note>
    Task<CancelOrderLineResponse> CancelOrderLineAsync(string orderId, string itemId, CancelOrderLineRequest request, CancellationToken ct = default);

    /// <summary>Re-prints the kitchen docket (idempotent) and/or the invoice duplicate
    /// (a new generation-3 print row — the same invoice/QR).</summary>
    /// <exception cref="Http.ServerApiException">
    /// NOT_CHARGED (nothing issued) / BAD_REQUEST / NOT_FOUND.
    /// </exception>
    Task<InvoiceOrderResponse> InvoiceOrderAsync(string orderId, InvoiceOrderRequest request, CancellationToken ct = default);

    /// <summary>The order's itemized ticket for receipt reprints — works for live
    /// clean sales AND after a cancellation (the void-invoice Arabic block carries
    /// the reversal context). The locator stays server-side (security decision:
    /// only the printed QR links give a holder the invoice); this is the cashier
    /// POS's approved path to the same data.</summary>
    /// <exception cref="Http.ServerApiException">NOT_CHARGED / BAD_REQUEST / NOT_FOUND.</exception>
    Task<OrderTicketResponse> GetOrderTicketAsync(string orderId, CancellationToken ct = default);

    /// <summary>The till's order history — today when <paramref name="date"/> is
    /// null (the live status panel), else every PAID order on that calendar day
    /// with capped return/void net totals (the report cards reconcile against it).
    /// Any <c>SaleId</c> drills into <see cref="GetOrderTicketAsync"/>; a past
    /// date's result carries <c>Truncated</c> when pagination hit its cap, so
    /// every cashier-facing surface can distinguish "that's all of them" from
    /// "that's the newest N". The endpoint returns newest-first.</summary>
    /// <exception cref="Http.ServerApiException">BAD_REQUEST (bad date or &gt;30 days back).</exception>
    Task<OrderHistoryResponse> GetHistoryAsync(DateOnly? date, CancellationToken ct = default);
}
