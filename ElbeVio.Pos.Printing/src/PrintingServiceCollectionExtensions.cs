using System;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

using ElbeVio.Pos.Printing.Transports;
using ElbeVio.Pos.Printing.Windows;

namespace ElbeVio.Pos.Printing;

/// <summary>
/// Registers the printing module.
/// </summary>
public static class PrintingServiceCollectionExtensions
{
	/// <summary>
	/// Registers the printing module's services. Call once at startup.
	/// </summary>
	public static IServiceCollection AddPosPrinting(this IServiceCollection s,
		Action<PrintingOptions> configure = null)
	{
		// Options are built eagerly and captured by the factories below, so configure runs once
		// and later edits to the registered instance reach the same object.
		var options = new PrintingOptions();
		configure?.Invoke(options);

		// TryAdd throughout lets a host register its own implementation, such as a test clock,
		// before calling this and keep it.
		s.TryAddSingleton(TimeProvider.System);
		s.TryAddSingleton(options);
		s.TryAddSingleton<IPrinterSettingsStore>(_ => new JsonPrinterSettingsStore(options));
		s.TryAddSingleton<IPrinterDiscovery, PrinterDiscovery>();
		s.TryAddSingleton<IPrinterTransportFactory, PrinterTransportFactory>();
		// Windows gets the GDI printer; other hosts get the unsupported stub.
		s.TryAddSingleton<IWindowsGraphicsPrinter>(_ => OperatingSystem.IsWindows()
			? new WindowsGdiPrinter()
			: new UnsupportedWindowsGraphicsPrinter());
		// Falls back to the stub when the registered graphics printer does not also implement
		// diagnostics.
		s.TryAddSingleton<IPrinterDiagnostics>(sp =>
			sp.GetRequiredService<IWindowsGraphicsPrinter>() as IPrinterDiagnostics
			?? new UnsupportedWindowsGraphicsPrinter());
		// The last print outcome, host-wide. The tracker is the singleton and
		// the dashboard-facing interface points at that same instance, so every
		// reporter and every consumer share one truth.
		s.TryAddSingleton<PrinterStatusTracker>();
		// Resolved through the concrete tracker so reporters and readers share one instance
		// instead of getting a second tracker.
		s.TryAddSingleton<IPrinterStatusProvider>(sp => sp.GetRequiredService<PrinterStatusTracker>());
		s.TryAddSingleton<ReceiptPrinter>();
		s.TryAddSingleton<IReceiptPrinter>(sp => sp.GetRequiredService<ReceiptPrinter>());
		// The concrete printer carries the whole module's print surface
		// (Z-report, pre-bill); each seam resolves to the same instance.
		s.TryAddSingleton<IZReportPrinter>(sp => sp.GetRequiredService<ReceiptPrinter>());
		// Each printer interface forwards to the single ReceiptPrinter, so registering one of them
		// separately beforehand splits that surface onto another instance.
		s.TryAddSingleton<IPreBillPrinter>(sp => sp.GetRequiredService<ReceiptPrinter>());
		s.TryAddSingleton<IOrderTicketPrinter>(sp => sp.GetRequiredService<ReceiptPrinter>());
		s.TryAddSingleton<ITicketPreview>(sp => sp.GetRequiredService<ReceiptPrinter>());
		return s;
	}
}
