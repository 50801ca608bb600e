/*
 * Unlike IReceiptPrinter.PrintZReportAsync, this Z report print also takes a ZReportPrintContext.
 */
using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Printing;

public interface IZReportPrinter
{
	Task<PrintResult> PrintZReportAsync(ZReport z, CatalogResponse catalog, ZReportPrintContext context, CancellationToken ct = default);
}
