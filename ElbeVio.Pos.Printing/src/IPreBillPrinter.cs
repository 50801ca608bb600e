/*
 * Asynchronous printing of a pre-bill together with a catalog, reported as a PrintResult.
 */
using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Printing;

public interface IPreBillPrinter
{
	Task<PrintResult> PrintPreBillAsync(PreBill bill, CatalogResponse catalog, CancellationToken ct = default);
}
