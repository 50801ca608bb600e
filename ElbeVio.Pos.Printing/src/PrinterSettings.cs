namespace ElbeVio.Pos.Printing;

/// <see cref="PrinterSettings"/>
/// <remarks>
/// The cashier-configured printer. <see cref="Kind"/> picks the transport;
/// each transport reads only the fields it needs. The nullable properties are
/// per-machine overrides; <c>null</c> keeps the default.
/// </remarks>
/// <param name="Kind">Which transport the host builds.</param>
/// <param name="WindowsPrinterName">The Windows queue name.</param>
/// <param name="Host">The TCP host of a network printer.</param>
/// <param name="Port">The raw TCP port of a network printer.</param>
/// <param name="FileDirectory">The drop directory the file transport writes into.</param>
/// <param name="Paper">The paper width.</param>
/// <param name="OpenDrawerOnCash">Whether a cash settle kicks the drawer.</param>
/// <param name="PrintQr">Whether the receipt prints the QR code.</param>
/// <seealso cref="IPrinterSettingsStore"/>
public sealed record PrinterSettings(
	PrinterTransportKind Kind,
	string WindowsPrinterName,
	string Host,
	int Port,
	string FileDirectory,
	PaperWidth Paper,
	bool OpenDrawerOnCash,
	bool PrintQr)
{
	/// <summary>How the transport delivers the job.</summary>
	public PrintMode Mode { get; init; }

	/// <summary>
	/// The device's character code table (ESC <c>t</c> n), or <c>null</c> to
	/// keep the default.
	/// </summary>
	public byte? CodePageTable { get; init; }

	/// <summary>
	/// Cancel Kanji mode (<c>ESC q n</c>), or <c>null</c> to keep the default.
	/// </summary>
	public bool? CancelKanjiMode { get; init; }

	/// <summary>The receipt width in characters, or <c>null</c> to keep the default.</summary>
	public int? Columns { get; init; }

	/// <summary>Blank lines fed before the cut, or <c>null</c> to keep the default.</summary>
	public int? FeedLinesBeforeCut { get; init; }

	/// <summary>The drawer kick pulse length in milliseconds, or <c>null</c> to keep the default.</summary>
	public int? DrawerPulseMs { get; init; }

	/// <summary>The QR module size, or <c>null</c> to keep the default.</summary>
	public int? QrModuleSize { get; init; }
}
