/*
 * Groups receipt-printer operations: sale tickets, Z reports, a test page and opening the cash
 * drawer, each returning a PrintResult asynchronously.
 */
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Data.Sales;

namespace ElbeVio.Pos.Printing;

public interface IReceiptPrinter
{
	/// <summary>
	/// Because copy defaults to false, callers that omit it request a non-copy print.
	/// </summary>
	Task<PrintResult> PrintSaleAsync(StoredSale sale, CatalogResponse catalog, bool copy = false, CancellationToken ct = default);

	Task<PrintResult> PrintZReportAsync(ZReport z, CatalogResponse catalog, CancellationToken ct = default);

	Task<PrintResult> PrintTestAsync(CancellationToken ct = default);

	Task<PrintResult> OpenDrawerAsync(CancellationToken ct = default);
}
