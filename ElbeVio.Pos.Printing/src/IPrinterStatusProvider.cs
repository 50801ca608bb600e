/*
 * Exposes the current PrinterStatus and raises Changed carrying a PrinterStatus value.
 */
namespace ElbeVio.Pos.Printing;

public interface IPrinterStatusProvider
{
	PrinterStatus Current { get; }
	event EventHandler<PrinterStatus> Changed;
}
