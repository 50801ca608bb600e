namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// TPV-driven whole-order cancellation (contract §3.4). Distinct from
/// the kiosk-facing `DELETE /order/{id}` — this one is the back-office
/// path and carries employee identity + structured reason.
/// </summary>
public sealed record CancelOrderRequest
{
    /// <summary>UID of the TPV employee performing the cancellation (for audit).</summary>
    public required string TpvUserId { get; init; }

    /// <summary>Idempotency key. Server short-circuits on a repeat to keep retries safe.</summary>
    public required string ClientRequestId { get; init; }

    /// <summary>
    /// Structured reason. Recommended values: <c>CUSTOMER_CANCELLED</c>,
    /// <c>WRONG_ORDER</c>, <c>OUT_OF_STOCK</c>, <c>TEST_ORDER</c>,
    /// <c>OTHER</c>. Free text up to 200 chars may accompany the code.
    /// </summary>
    public required string Reason { get; init; }

    /// <summary>Optimistic concurrency — server returns 409 on mismatch (§3.5 status codes).</summary>
    public string? ExpectedVersion { get; init; }
}
