/*
 * Returns, synchronously, a read-only list of strings naming Windows printers.
 */
namespace ElbeVio.Pos.Printing;

public interface IPrinterDiscovery
{
	IReadOnlyList<string> ListWindowsPrinters();
}
