using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Data.Cash;

/// <summary>
/// Result of closing a cash session: the close event, its Z-report and the
/// counted cash amount.
/// </summary>
public sealed record CashCloseResult(
    CashCloseEvent Event,
    ZReport ZReport,
    long CountedCents)
{
    /// <summary>
    /// Positive means more cash was counted than expected, negative means a shortfall; a missing
    /// expected amount counts as zero, e.g. 5000 counted gives +5000.
    /// </summary>
    public long DifferenceCents => CountedCents - (ZReport.ExpectedCashCents ?? 0);
}

/// <summary>
/// A cash event waiting in the local outbox, with the number of send attempts so far.
/// </summary>
public sealed record OutboxCashEvent(
    long LocalSeq,
    string EventId,
    string CashSessionId,
    CashEventType Type,
    string PayloadJson,
    int Attempts);
