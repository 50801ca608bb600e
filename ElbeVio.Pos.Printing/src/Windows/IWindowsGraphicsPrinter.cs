/*
 * Prints a rendered TicketImage on a named printer under a given job name.
 */
using ElbeVio.Pos.Printing.Rendering;

namespace ElbeVio.Pos.Printing.Windows;

public interface IWindowsGraphicsPrinter
{
	Task PrintAsync(string printerName, TicketImage image, string jobName, CancellationToken ct = default);
}
