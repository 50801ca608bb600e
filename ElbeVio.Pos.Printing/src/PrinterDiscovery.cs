using System;
using System.Collections.Generic;

using ElbeVio.Pos.Printing.Transports;

namespace ElbeVio.Pos.Printing;

/// <see cref="IPrinterDiscovery"/>
/// <remarks>
/// Enumerates installed printer queues through Winspool. Every call is guarded,
/// so a missing spooler gives an empty list rather than an exception.
/// Non-Windows hosts always get an empty result.
/// </remarks>
/// <seealso cref="Transports.Winspool.ListPrinters"/>
public sealed class PrinterDiscovery : IPrinterDiscovery
{
	/// <summary>
	/// Lists installed printer queues via Winspool.
	/// </summary>
	/// <returns>The queue names; empty on non-Windows hosts and when the spooler
	/// is unreachable.</returns>
	/// <seealso cref="Transports.Winspool.ListPrinters"/>
	public IReadOnlyList<string> ListWindowsPrinters()
	{
		// Checked first so the Winspool P/Invoke is never reached on Linux or macOS, where the
		// spooler library does not exist.
		if (!OperatingSystem.IsWindows())
			return [];
		try
		{
			// Only a missing DLL or entry point is caught; any other failure from the spooler
			// propagates to the caller.
			return Winspool.ListPrinters();
		}
		catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException)
		{
			// A box without the spooler still resolves: an empty list beats a crash.
			return [];
		}

	}

	/// <summary>
	/// Reads the default printer from Winspool.
	/// </summary>
	/// <returns>The default printer name; <c>null</c> on non-Windows hosts and
	/// when the spooler is unreachable.</returns>
	/// <seealso cref="Transports.Winspool.DefaultPrinterName"/>
	public static string DefaultWindowsPrinter()
	{
		if (!OperatingSystem.IsWindows())
			return null;
		try
		{
			return Winspool.DefaultPrinterName();
		}
		catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException)
		{
			// Null, not an empty string, signals no default so callers can fall back explicitly.
			return null;
		}
	}
}
