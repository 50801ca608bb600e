using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Data.Sales;

/// <summary>
/// Read access to locally stored sales plus the printed flag.
/// </summary>
public interface ISalesStore
{
    Task<StoredSale?> GetAsync(string saleId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns null when no sale carries that invoice number.
    /// </summary>
    Task<StoredSale?> GetByInvoiceNumberAsync(string invoiceNumber, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<StoredSale>> ListBySessionAsync(string cashSessionId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns at most limit recent sales, 100 by default.
    /// </summary>
    Task<IReadOnlyList<StoredSale>> ListRecentAsync(int limit = 100, CancellationToken cancellationToken = default);
    /// <summary>
    /// Uses a local calendar day, not a UTC range.
    /// </summary>
    Task<IReadOnlyList<StoredSale>> ListByLocalDayAsync(DateOnly day, CancellationToken cancellationToken = default);

    /// <summary>
    /// PV1-41: ventas de rectificativa (no rechazadas) de las <paramref name="originalSaleIds"/>
    /// indicadas. Lo usa el cierre Z para restar el ajuste a cobro/IVA en Caja.
    /// </summary>
    Task<IReadOnlyList<StoredSale>> ListRefundsOfAsync(IReadOnlyCollection<string> originalSaleIds, CancellationToken cancellationToken = default);
    /// <summary>
    /// Lists sales the server rejected.
    /// </summary>
    Task<IReadOnlyList<StoredSale>> ListRejectedAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns the last issued invoice for the heartbeat, or null if none exists.
    /// </summary>
    Task<HeartbeatLastInvoice?> GetLastInvoiceAsync(CancellationToken cancellationToken = default);
    Task MarkPrintedAsync(string saleId, CancellationToken cancellationToken = default);
}
