namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Cash-event type for <see cref="CashEventRequest"/>. A single <c>cash_event</c> sync
/// operation covers all three; the discriminator is <see cref="CashEventRequest.EventType"/>,
/// and each branch of the type-discriminated union has its own required-field set (e.g.
/// <see cref="CashEventRequest.OpeningAmountCents"/> for <see cref="Open"/>,
/// <see cref="CashEventRequest.ExpectedAmountCents"/>/<see cref="CashEventRequest.CountedAmountCents"/>/
/// <see cref="CashEventRequest.Denominations"/> for <see cref="Close"/>).
/// </summary>
public enum CashEventType
{
    /// <summary>
    /// Member names are the discriminator; each branch carries its own required fields, so adding
    /// one needs a new field set.
    /// </summary>
    Open,
    Movement,
    Close,
}
