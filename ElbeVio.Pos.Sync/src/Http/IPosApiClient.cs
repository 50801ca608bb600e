using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Sync.Http;

/// <summary>
/// All B2B wire outcomes share the ONE transport authority, timeout, and 429 backoff
/// — POS_FACING_CALLS (heartbeat/cancel/invoice-order/stock-check + every
/// account call) with a &gt;=1s spin-up; POST /api/sales is the SOLE sync exception and
/// always uses its own 5s timeout and its own deferral policy. There is no wire retry
/// door (production invariant 3).
/// </summary>
public interface IPosApiClient
{
    /// <summary>
    /// Exchanges the pairing code for the site credentials. It runs before any secret exists.
    /// </summary>
    Task<PairResponse> PairAsync(PairRequest request, CancellationToken ct = default);

    /// <summary>
    /// A null etag forces a full fetch. Otherwise the result can report the catalog unchanged.
    /// </summary>
    Task<CatalogFetchResult> GetCatalogAsync(string? etag, CancellationToken ct = default);

    /// <summary>
    /// POST /api/sales. Per-invoice outcomes come back inside the response — e.g.
    /// INCOMPLETE_HISTORY_GAP throws. <paramref name="timeout"/> is the one pass's client
    /// timeout (transport default 5s when <c>null</c>). <paramref name="ct"/> is the ONLY
    /// way a client-side abort is classified Retry (caller-initiated shutdown/cancel); a
    /// timeout of ANY length throws TransportFailureException(Timeout) → Postpone.
    /// Load-bearing for SalesDrainWorker — only one caller today, thread the deferral
    /// scheduling deliberately rather than assuming parity.
    /// </summary>
    Task<SalesBatchResponse> PostSalesAsync(IReadOnlyList<string> salePayloads,
        TimeSpan? timeout = null, CancellationToken ct = default);

    /// <summary>
    /// POST /api/cash-events. <b>Never throws</b> on a per-event outcome (every event gets a
    /// queue disposition; only TransportFailureException and 401/403-class ServerApiException
    /// escape). <paramref name="ct"/> is the ONLY mechanism that classifies a client-side
    /// abort as Retry — a timeout of ANY length throws TransportFailureException(Timeout)
    /// → Postpone for the whole batch. Load-bearing for CashEventDrainWorker, which
    /// inverts the sales contract (retries infinitely, escalation is an alarm only).
    /// </summary>
    Task<CashBatchResponse> PostCashAsync(
        IReadOnlyList<string> eventPayloads,
        CancellationToken ct = default);

    /// <summary>
    /// Goes through the shared transport with its &gt;=1s spin-up and 429 backoff. It is not exempt
    /// like POST /api/sales.
    /// </summary>
    Task<HeartbeatResponse> HeartbeatAsync(HeartbeatRequest request, CancellationToken ct = default);

    /// <summary>
    /// Feeds IServerOrdersService.GetOpenAsync. It shares the one transport's 429 backoff state.
    /// </summary>
    Task<OpenOrdersResponse> GetOpenOrdersAsync(CancellationToken ct = default);

    /// <summary>
    /// GET /api/sales/{saleId}. An unknown — or empty — <paramref name="saleId"/>
    /// resolves as a clean <see cref="Core.Contract.SaleResult.NotFound"/> per the contract,
    /// NEVER a transport failure or a ServerApiException. 429/503/425 still throw their
    /// typed exceptions. Honours the shared 429 backoff authority — 429-activity returns the
    /// last-known snapshot via <see cref="Core.Contract.SaleResult.Unknown"/> ("do not charge",
    /// <see cref="Core.Contract.SaleResult.WasBusy"/>), never a fresh server claim.
    /// </summary>
    Task<Core.Contract.SaleResult> GetSaleAsync(
        string saleId,
        string? invoiceNumber = null,
        string? hash = null,
        TimeSpan? timeout = null,
        CancellationToken ct = default);

    // ---- pay-later accounts (direct online account calls) ----
    // Every method below returns the wire DTO; field-level shape is in
    // ElbeVio.Pos.Core/Contract/AccountContracts.cs. Typed rejections surface
    // as ServerApiException (ErrorCode + raw message verbatim for the UI);
    // transport misses as TransportFailureException (Offline/Timeout) — never a
    // runtime queue. All go through the one shared B2B transport authority (incl.
    // its >=1s spin-up and 429 backoff, AppConstants) — none is the POSTPONE/retry
    // exempt POST /api/sales.

    Task<OpenAccountResponse> OpenAccountAsync(OpenAccountRequest request, CancellationToken ct = default);
    /// <summary>
    /// Reads one account, including the checksum that AddRoundAsync must send back.
    /// </summary>
    Task<AccountResponse> GetAccountAsync(string orderId, CancellationToken ct = default);
    /// <summary>
    /// Partial account update. It shares the direct-online contract, with typed rejections as
    /// ServerApiException.
    /// </summary>
    Task<AccountResponse> UpdateAccountAsync(string orderId, UpdateAccountRequest request, CancellationToken ct = default);
    /// <param name="request">MUST carry the resolved <c>Items</c> + the
    /// <c>Checksum</c> slice the cashier resolved against (stale rejects as
    /// STALE_ORDER). <c>Tab</c>/<c>OrderType</c> are ignored by the endpoint.</param>
    Task<AddRoundResponse> AddRoundAsync(string orderId, AddRoundRequest request, CancellationToken ct = default);
    /// <summary>
    /// Removes one line from an account. Offline or timeout throws TransportFailureException;
    /// nothing is queued.
    /// </summary>
    Task<RemoveLineResponse> RemoveLineAsync(string orderId, string itemId, RemoveLineRequest request, CancellationToken ct = default);
    /// <summary>
    /// Fires a course to the kitchen for the account. Direct-online with no retry door.
    /// </summary>
    Task<FireCourseResponse> FireCourseAsync(string orderId, FireCourseRequest request, CancellationToken ct = default);
    /// <summary>
    /// Moves the account to another table. The target being occupied rejects server-side.
    /// </summary>
    Task<MoveAccountResponse> MoveAccountAsync(string orderId, MoveAccountRequest request, CancellationToken ct = default);
    /// <summary>
    /// Requests the pre-bill. Like the other account calls it never goes through the sales postpone
    /// path.
    /// </summary>
    Task<PreBillResponse> PreBillAsync(string orderId, PreBillRequest request, CancellationToken ct = default);

    /// <summary>Advances a server fast-pay order's fulfilment status (UX plan §14).
    /// 400s carry INVALID_TRANSITION / UNSUPPORTED_ORDER_TYPE / ORDER_ALREADY_COMPLETED;
    /// a 404 a typed NOT_FOUND. Direct online, like every admin endpoint (no
    /// runtime queue — a failed advance surfaces as an error to retry).</summary>
    Task<UpdateOrderStatusResponse> UpdateOrderStatusAsync(string orderId, UpdateOrderStatusRequest request, CancellationToken ct = default);

    /// <summary>POST /api/orders/{id}/cancel. <b>Not POST /api/sales</b> — the
    /// POSTPONE/retry exemption doesn't apply; every PAID-order action here
    /// (cancel, line cancel, invoice/kitchen reprint) is DIRECT ONLINE with no
    /// postpone door. Reverses an ALREADY-ISSUED sale (refund, void-invoice
    /// chain), so the throw list is the payment contract: ORDER_TERMINAL (completed —
    /// nothing charged, a definitive reject), INVALID_PAYMENT_METHOD (no valid cash
    /// refund basis — the cashier's lead to hand-void), HASH_MISMATCH (catalog drift
    /// under a cancellable order — nothing charged), CNV_EXISTING_NOT_SILENT(422, the
    /// reprint path's error CODE) → otherwise the shared ServerApiException/transport
    /// contract.</summary>
    Task<CancelOrderResponse> CancelOrderAsync(
        string orderId, CancelOrderRequest request, CancellationToken ct = default);

    /// <summary>DELETE /api/orders/{id}/orders/{item_id} — refund + void-invoice +
    /// partial order update. Same direct-online, no-postpone-door contract as
    /// <see cref="CancelOrderAsync"/>; NOT valid on fast-pay orders (409 BAD_REQUEST —
    /// use the order cancel there).</summary>
    Task<CancelOrderLineResponse> CancelOrderLineAsync(
        string orderId, string itemId, CancelOrderLineRequest request, CancellationToken ct = default);

    /// <summary>POST /api/orders/{id}/invoice-order — re-prints, never re-issues a
    /// different invoice (CNV-EXISTING-NOT-SILENT): 422 CNV_EXISTING_NOT_SILENT
    /// (the error CODE, not a precondition name — a precondition body reads
    /// {"reason":"CNV_EXISTING_NOT_SILENT"}) when an issued CNV exists but no coverage
    /// proof was attached (proposal required; do not charge); stale evidence reads as
    /// ELIGIBILITY_CHANGED and retries once with the same key. Kitchen reprints are
    /// idempotent no-write replays; invoice replays never write a NEW print row — the
    /// same QR panel as the original receipt. (AUTH_FAILED 422 stays the
    /// soft-deleted-catalog-row reprint edge.) PAID-order action — direct online, no
    /// postpone door. 409 BAD_REQUEST = order not charged/issued (nothing to reprint);
    /// 404 = not a server order.</summary>
    Task<InvoiceOrderResponse> InvoiceOrderAsync(
        string orderId, InvoiceOrderRequest request, CancellationToken ct = default);

    /// <summary>GET /api/orders/{id}/ticket — the order's itemized ticket for
    /// receipt reprints. Works for live clean sales AND after a cancellation
    /// (refund state rides along for the void-invoice Arabic block). 409
    /// <c>NOT_CHARGED</c> = front never issued (nothing to reprint — a
    /// cashier-actionable miss); 404 <c>NOT_FOUND</c> = unknown or out-of-site
    /// id. Mixed outcomes are flags on a 200 body (like cancel's ALREADY_CANCELLED
    /// and invoice's NOTHING_TO_PRINT), never extra status codes.</summary>
    Task<OrderTicketResponse> GetOrderTicketAsync(
        string orderId, CancellationToken ct = default);

    /// <summary>GET /api/orders/history (repeatable <c>state</c> filter, subset of
    /// PAID/CANCELLED; unknown values → 400 BAD_REQUEST, an invalid <c>date</c> →
    /// 400 BAD_REQUEST): the till's order list. <c>state</c> null = both states
    /// (throw markers are a SEPARATE facility, deliberately not a state). <paramref name="date"/>
    /// null = today's paid orders = the status panel's rows (direction-calls.md
    /// §B1.2 — cancels REMOVE rows; the sell-guard predicate stays <c>CancelAt≥T0</c>);
    /// a date = any past calendar day (up to 30 days back inclusive, site-local,
    /// oldest-first) and the scope used by the entry-screens' order list — there
    /// CANCELLED rows ARE listed (strikethrough, no Re-print) so a cancellation
    /// stays provable until the standard 8-week purge; the CancelAt≥T0 predicate
    /// governs transaction SELECTION inside a legacy report-line source — never
    /// this list display. Each row's <c>SaleId</c> feeds
    /// <see cref="GetOrderTicketAsync"/> (any row — a cancelled one's ticket
    /// answers with the reversal context). Grouping when present: AccountId /
    /// CateringContractId / SubscriptionContractId / FastPayLocalId.</summary>
    Task<OrderHistoryResponse> GetOrderHistoryAsync(
        DateOnly? date, CancellationToken ct = default);

    // ---- customer directory ----

    Task<CustomerSearchResponse> SearchCustomersAsync(string query, CancellationToken ct = default);
    /// <summary>
    /// Creates a customer. The server enforces the name/phone rule and its rejection surfaces as
    /// ServerApiException.
    /// </summary>
    Task<CreateCustomerResponse> CreateCustomerAsync(CreateCustomerRequest request, CancellationToken ct = default);
    /// <summary>
    /// Partial customer update. A phone already used in-site rejects with a hinting message.
    /// </summary>
    Task<UpdateCustomerResponse> UpdateCustomerAsync(string customerId, UpdateCustomerRequest request, CancellationToken ct = default);

    // ---- stock ----

    Task<LowStockResponse> GetLowStockAsync(CancellationToken ct = default);
    /// <summary>
    /// A null etag forces a full stock fetch. Passing the cached ETag lets a 304 keep the cached
    /// snapshot.
    /// </summary>
    Task<StockFetchResult> GetProductStockAsync(string? etag, CancellationToken ct = default);

    /// <summary>Opens the server's push stream; the body is read with <see cref="SseReader"/>.</summary>
    Task<HttpResponseMessage> OpenStreamAsync(CancellationToken ct = default);
}
