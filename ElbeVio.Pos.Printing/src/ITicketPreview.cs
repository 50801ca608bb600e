/*
 * Builds TicketPreview values for a test page, a sample sale, a stored sale and an order ticket,
 * each asynchronously and cancellable.
 */
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Data.Sales;

namespace ElbeVio.Pos.Printing;

public interface ITicketPreview
{
	Task<TicketPreview> PreviewTestPageAsync(PrinterSettings settings, CancellationToken ct = default);

	Task<TicketPreview> PreviewSampleSaleAsync(PrinterSettings settings, CatalogResponse catalog, CancellationToken ct = default);

	/// <summary>
	/// Unlike the two methods above, this and the order-ticket preview take no PrinterSettings
	/// argument.
	/// </summary>
	Task<TicketPreview> PreviewSaleAsync(StoredSale sale, CatalogResponse catalog, bool copy, CancellationToken ct = default);

	Task<TicketPreview> PreviewOrderTicketAsync(OrderTicket ticket, CatalogResponse catalog, bool copy, CancellationToken ct = default);
}
