using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Sync;

/// <summary>
/// Advances a server fast-pay order's fulfilment status from POS — the POS-side
/// trigger for the server's lifecycle/notification cascade (UX plan §14). Direct
/// online call, no runtime offline queue (v1 decision): a failed advance is
/// retried by the caller (the window shows "Try again") rather than silently
/// queued — the same shape as the rest of the direct-online admin endpoints.
/// </summary>
public interface IOrderStatusService
{
    /// <returns><see cref="UpdateOrderStatusResponse"/> with the new status and
    /// <c>NotifyFailed</c> when the internal notify call didn't land (the status
    /// still advanced — surface a small "resend" affordance).</returns>
    /// <exception cref="Http.ServerApiException">
    /// INVALID_TRANSITION / UNSUPPORTED_ORDER_TYPE / ORDER_ALREADY_COMPLETED /
    /// NOT_FOUND / AUTH_FAILED.
    /// </exception>
    Task<UpdateOrderStatusResponse> UpdateStatusAsync(string orderId, UpdateOrderStatusRequest request, CancellationToken ct = default);
}
