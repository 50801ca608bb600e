/*
 * Kinds of destination for printer bytes: Windows spooler, network or file.
 */
namespace ElbeVio.Pos.Printing;

public enum PrinterTransportKind
{
	WindowsSpooler,
	Network,
	File
}
