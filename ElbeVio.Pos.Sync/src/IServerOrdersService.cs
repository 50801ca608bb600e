using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Sales;
using ElbeVio.Pos.Data.Sales;

namespace ElbeVio.Pos.Sync;

/// <summary>
/// Server fast-pay orders (UX plan §14) from the POS: the open ("Paid") orders
/// list for the till's status panel, and the online-only fast-pay charge. A
/// charged order ISSUES A NORMAL INVOICE through the same cash/card/Arabic/signing
/// pipeline, then pulls its productized items for local advancement — one engine,
/// no parallel issuance path.
/// </summary>
public interface IServerOrdersService
{
    /// <summary>
    /// The open ("Paid") server orders shown on the till's status panel.
    /// </summary>
    Task<OpenOrdersResponse> GetOpenAsync(CancellationToken ct = default);

    /// <summary>Raised when the cashier taps an order's "open in POS" action —
    /// the status panel resolves + activates the matching table tab (panel order
    /// login stays a graceful placeholder). Listening is optional (the panel's
    /// event raises without subscribers).</summary>
    event EventHandler? WhatsappHandoff;

    /// <returns>The issued invoice with server-order context attached (callers
    /// show the order number + checked amount; the receipt gains the
    /// "order #N" line via the server-order-ticket resolver).</returns>
    /// <exception cref="Http.ServerApiException">ORDER_NOT_PAID / ORDER_NOT_FOUND /
    /// AMOUNT_MISMATCH / AUTH_FAILED / transport problems. The draft is
    /// re-checked against the server's authoritative returnable set (populated
    /// inside) — never trust a stale panel.</exception>
    Task<IssuedSale> ChargeServerOrderAsync(SaleDraft draft, CancellationToken ct = default);

    /// <summary>Raised when the open set changes — per process-panel result, after
    /// a charge, and when the SSE push signals a server-side change while the
    /// window is open. Method-direction: the absorbed model panel also listens
    /// here (it has no status window of its own) — the bus now starts with the
    /// app and runs app-wide.</summary>
    event EventHandler? OrdersChanged;
}
