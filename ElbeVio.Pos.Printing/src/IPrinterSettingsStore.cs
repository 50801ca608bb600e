/*
 * Asynchronously reads and writes a PrinterSettings value, each call cancellable.
 */
namespace ElbeVio.Pos.Printing;

public interface IPrinterSettingsStore
{
	Task<PrinterSettings> GetAsync(CancellationToken ct = default);

	Task SaveAsync(PrinterSettings s, CancellationToken ct = default);
}
