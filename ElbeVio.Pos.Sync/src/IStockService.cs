namespace ElbeVio.Pos.Sync;

/// <summary>
/// Cached product stock — the till shows it after login, before the first server pull.
/// The "low stock" POS UX (direction-calls.md §B2) — summary on
/// the status window, a muted cue per quick-tile, quantity shown as integers only.
/// </summary>
public interface IStockService
{
    /// <summary>Current snapshot; <c>Items</c> empty until a catalog sync succeeds (initial load/reconnect).</summary>
    StockView Current { get; }

    /// <summary>True once a stock sync has succeeded since app start. The till is the
    /// selling system of record; UI copy says which stock set is currently visible.</summary>
    bool IsProductStockFresh { get; }

    /// <summary>Raised after a snapshot change that affected something <see cref="Current"/> exposes.</summary>
    event EventHandler? Changed;

    /// <summary>Internal catalog-sync hook: loads the product-stock cache then the low-stock cache. Both missing → an empty view.</summary>
    Task LoadLocalAsync(CancellationToken ct = default);

    /// <summary>Pull trigger (app start / login / reconnect / 10-min periodic — driven by
    /// the app shell): one low-stock list GET, then one product-stock GET with the cached
    /// ETag (a first pull omits it; a 304 keeps the cached snapshot). Skips a pass while an
    /// in-flight pull or a push-triggered refresh hasn't finished.
    /// NEVER PostAsync — no retry door on this call (production invariant 3).</summary>
    /// <exception cref="Http.ServerApiException">A server rejection; transport failures surface as their own exception types. Callers swallow — stock is advisory.</exception>
    Task RefreshAsync(CancellationToken ct = default);

    /// <summary>Push-trigger entry: runs a low-stock <see cref="RefreshAsync"/> immediately on
    /// a stock-update event (the order-batch endpoint reporting changed low-stock rows). A
    /// refresh is already running or pending → intentionally a no-op even when the running one
    /// was triggered by polling (stock-only this pass — the next poll always picks up fresh state).
    /// NEVER PostAsync — no retry door on this call (production invariant 3).</summary>
    void RequestRefresh();
}
