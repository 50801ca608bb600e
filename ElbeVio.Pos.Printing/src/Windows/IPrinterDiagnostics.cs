/*
 * Returns PrinterDriverInfo for the printer identified by the given name.
 */
namespace ElbeVio.Pos.Printing.Windows;

public interface IPrinterDiagnostics
{
	PrinterDriverInfo GetDriverInfo(string printerName);
}
