using ElbeVio.Pos.Core.Cash;
using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Data.Cash;

/// <summary>
/// A cash session as stored: the denominations counted when it opened (for the float change) and the counted total + counts frozen
/// when it closed. The difference is the counted cash against the expected cash of the backup's <see cref="ZReport"/>.
/// </summary>
public sealed record CashSessionRecord
{
    public required string CashSessionId { get; init; }
    public required bool IsOpen { get; init; }

    public required DateTimeOffset OpenedAt { get; init; }
    public required string OpenedBy { get; init; }
    public required long OpeningCents { get; init; }

    public DateTimeOffset? ClosedAt { get; init; }    // null while open
    public string? ClosedBy { get; init; }
    public long? CountedCents { get; init; }          // null while open

    public ZReport? ZReport { get; init; }            // what the backup says happened — the close's egress data
    public CashCount? OpeningCount { get; init; }     // the change given out
    public CashCount? ClosingCount { get; init; }     // what the close physically counted
    public string? ClosingNotes { get; init; }

    /// <summary>
    /// The difference stays null while the session is open or when no expected cash is known.
    /// Counting 10500 against an expected 10000 gives +500, so a positive value is a surplus and a
    /// negative one a shortfall.
    /// </summary>
    public long? DifferenceCents =>
        CountedCents is { } counted && ZReport?.ExpectedCashCents is { } expected ? counted - expected : null;
}
