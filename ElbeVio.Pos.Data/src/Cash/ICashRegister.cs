/*
 * Declares the cash-register contract over CashSessionRecord sessions. Opening returns a
 * CashOpenEvent, adding a movement returns a CashMovementEvent, and closing returns a
 * CashCloseResult. A ZReport preview and a ShiftSummary can be read in between. Opening, movements
 * and closing take the acting tpvUserId, and their amounts are long values in cents.
 */
using ElbeVio.Pos.Core.Cash;
using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Data.Cash;

public interface ICashRegister
{
    Task<CashSessionRecord?> GetOpenSessionAsync(CancellationToken cancellationToken = default);
    Task<CashSessionRecord?> GetSessionAsync(string cashSessionId, CancellationToken cancellationToken = default);
    Task<CashOpenEvent> OpenAsync(string tpvUserId, long openingCents, CancellationToken cancellationToken = default);
    /// <summary>
    /// Overload that also takes a CashCount alongside the opening total in cents.
    /// </summary>
    Task<CashOpenEvent> OpenAsync(string tpvUserId, long openingCents, CashCount count, CancellationToken cancellationToken = default);
    Task<CashMovementEvent> AddMovementAsync(
        string tpvUserId,
        CashMovementDirection direction,
        long amountCents,
        string reason,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Same inputs as AddMovementAsync plus a leading movementKey string.
    /// </summary>
    Task<CashMovementEvent> AddMovementOnceAsync(
        string movementKey,
        string tpvUserId,
        CashMovementDirection direction,
        long amountCents,
        string reason,
        CancellationToken cancellationToken = default);

    Task<ZReport> PreviewZReportAsync(CancellationToken cancellationToken = default);
    Task<CashCloseResult> CloseAsync(string tpvUserId, long countedCents, CancellationToken cancellationToken = default);
    Task<CashCloseResult> CloseAsync(string tpvUserId, long countedCents, CashCount count, CancellationToken cancellationToken = default);
    /// <summary>
    /// Widest close overload, adding notes, which may be null.
    /// </summary>
    Task<CashCloseResult> CloseAsync(string tpvUserId, long countedCents, CashCount count, string? notes, CancellationToken cancellationToken = default);
    /// <summary>
    /// Passing no cashSessionId leaves it at its default of null.
    /// </summary>
    Task<ShiftSummary> GetShiftSummaryAsync(string? cashSessionId = null, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<CashMovementRecord>> ListMovementsAsync(string cashSessionId, CancellationToken cancellationToken = default);
    /// <summary>
    /// The limit defaults to 50 sessions.
    /// </summary>
    Task<IReadOnlyList<CashSessionRecord>> ListClosedSessionsAsync(int limit = 50, CancellationToken cancellationToken = default);
}
