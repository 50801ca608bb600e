/*
 * Builds an IPrinterTransport, which then sends PrintJob bytes, from PrinterSettings.
 */
namespace ElbeVio.Pos.Printing.Transports;

public interface IPrinterTransportFactory
{
	IPrinterTransport Create(PrinterSettings settings);
}
