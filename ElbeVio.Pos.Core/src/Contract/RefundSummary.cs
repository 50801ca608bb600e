namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Server-emitted refund breakdown returned when a paid order is
/// cancelled (contract §3.4). The kiosk MUST render these fields
/// verbatim and MUST NOT compute totals itself — the server is the
/// authoritative source for refund allocation across payment methods.
/// </summary>
public sealed record RefundSummary
{
    /// <summary>
    /// Amounts are whole cents held as long; render them as sent, since allocation across buckets
    /// is decided by the server.
    /// </summary>
    public required string OrderId { get; init; }
    public int OrderNumber { get; init; }
    public long TotalCents { get; init; }
    public long CashCents { get; init; }
    public long CardCents { get; init; }
    public long OnlineCents { get; init; }
    public long OtherCents { get; init; }
}
