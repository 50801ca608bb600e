using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Sync;

/// <summary>
/// The shared table/bill workspace's data + write surface:
/// the POS <-> waiter bridge tiles over server-owned Pay-Later
/// accounts. Writes are DIRECT-ONLINE — every mutation call
/// throws <see cref="Http.TransportFailureException"/>(kind Offline) when the
/// till has no route; there is no runtime offline queue and no lazy postpone
/// door. (Association with the shared account transport: these calls
/// share the ONE client's &gt;=1s spin-up and 429-backoff state with heartbeat /
/// cancel / invoice-order / stock-check — no toggle, no wire retry door;
/// sync's own POST /api/sales stays exempt.)
/// </summary>
public interface ITableAccountsService
{
    /// <summary>False until the site defines tables (the GET /api/tables
    /// <c>audit_only</c> mode): the POS layout then stays out of cash issuance.</summary>
    bool IsAvailable { get; }

    /// <summary>The latest open-account snapshot (initial load / reconnect /
    /// SSE push / periodic). Table occupancy tiles read this.</summary>
    OpenAccountsSnapshot Current { get; }

    /// <summary>Floor + occupancy, awaited once at startup (the sell window
    /// needs it before the table tab can reconcile). Loads the seed floor from
    /// <c>tables.json</c> when the server is unreachable so the bill/account
    /// path stays usable.</summary>
    Task<TableFloor> GetFloorAsync(CancellationToken ct = default);

    /// <summary>Fetches + caches the snapshot, raising <see cref="AccountsChanged"/>
    /// when the ETag changed.</summary>
    Task<OpenAccountsSnapshot> RefreshAsync(CancellationToken ct = default);

    /// <summary>Raised when the open set changes — after mutations, after a
    /// refresh, and on SSE push.</summary>
    event EventHandler? AccountsChanged;

    /// <returns>The account with its current list checksum (the round-add body
    /// forwards it as the server's optimistic-concurrency guard).</returns>
    /// <exception cref="Http.ServerApiException">NOT_FOUND.</exception>
    Task<OpenOrder> GetAsync(string orderId, CancellationToken ct = default);

    /// <summary>
    /// Opens a Pay-Later account. Like every write here it is direct-online, so with no route it
    /// throws instead of queueing.
    /// </summary>
    Task<OpenAccountResponse> OpenAsync(OpenAccountRequest request, CancellationToken ct = default);

    /// <param name="request">MUST carry the resolved <c>Items</c> + the
    /// <c>Checksum</c> slice fetched at resolution time (the dialog's responsibility).</param>
    /// <exception cref="Http.ServerApiException">STALE_ORDER / TAB_ID_INVALID / NOT_FOUND / BAD_REQUEST.</exception>
    Task<AddRoundResponse> AddRoundAsync(string orderId, AddRoundRequest request, CancellationToken ct = default);

    /// <exception cref="Http.ServerApiException">INVALID_TRANSITION / ORDER_NOT_FOUND / NOT_FOUND.</exception>
    Task<RemoveLineResponse> RemoveLineAsync(string orderId, string itemId, RemoveLineRequest request, CancellationToken ct = default);

    /// <exception cref="Http.ServerApiException">NOT_FOUND / BAD_REQUEST.</exception>
    Task<FireCourseResponse> FireCourseAsync(string orderId, FireCourseRequest request, CancellationToken ct = default);

    /// <exception cref="Http.ServerApiException">MOVE_OCCUPIED / BAD_REQUEST / NOT_FOUND.</exception>
    Task<MoveAccountResponse> MoveAsync(string orderId, MoveAccountRequest request, CancellationToken ct = default);

    /// <exception cref="Http.ServerApiException">BAD_REQUEST / NOT_FOUND.</exception>
    Task<OpenOrder> UpdateAsync(string orderId, UpdateAccountRequest request, CancellationToken ct = default);

    /// <summary>
    /// Prints a pre-bill for an open account. Direct-online like the other writes, with no offline
    /// fallback.
    /// </summary>
    Task<PreBillResponse> PreBillAsync(string orderId, PreBillRequest request, CancellationToken ct = default);
}
