namespace ElbeVio.Pos.Sync;

/// <summary>
/// Result of one outbox pass (cash first, then sales). HttpDown is true only when the pass failed
/// for a transport reason (timeout, network error), not when the server rejected something.
/// </summary>
public sealed record PushSummary(
    bool Ok,
    string Message,
    int SalesSent,
    int CashSent,
    int SalesRejected,
    int CashRejected,
    int Total,
    bool HttpDown);
