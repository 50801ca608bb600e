namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Body of <c>POST /api/v1/pos/orders/{id}/update-status</c>.
/// Thin projection of the legacy
/// <c>GET /api/update_account.php?action=&lt;x&gt;&amp;reason=…&amp;ref=…</c>
/// query-string convention, but sent as a request body.
///
/// <para>
/// <b>Action enum</b>:
/// </para>
/// <list type="table">
/// <listheader><term>Action</term><description>Required role</description></listheader>
/// <item><term><c>void-item</c></term><description>supervisor (or owner/admin)</description></item>
/// <item><term><c>void-account</c></term><description>supervisor (or owner/admin)</description></item>
/// <item><term><c>discount</c></term><description>cashier (or higher)</description></item>
/// <item><term><c>unvoid</c></term><description>supervisor (or owner/admin)</description></item>
/// </list>
/// </summary>
public sealed record UpdateOrderStatusRequest
{
    /// <summary>Cashier's TpvUserId — required for inline role check.</summary>
    public required string TpvUserId { get; init; }

    /// <summary>Action selector. One of <c>void-item</c> / <c>void-account</c> / <c>discount</c> / <c>unvoid</c>.</summary>
    public required string Action { get; init; }

    /// <summary>
    /// Free-text reason. REQUIRED for void-item, void-account, unvoid
    /// (P8 immunity — no hardcoded reasons in the apps). MAY be null
    /// for discount.
    /// </summary>
    public string? Reason { get; init; }

    /// <summary>
    /// Optimistic-concurrency token from a prior
    /// <c>showOpenAccount</c> response. <b>Required.</b>
    /// </summary>
    public required string ExpectedVersion { get; init; }

    /// <summary>
    /// Idempotency key — required. Cache-hit replay envelopes carry
    /// this same value back unchanged.
    /// </summary>
    public required string ClientRequestId { get; init; }
}
