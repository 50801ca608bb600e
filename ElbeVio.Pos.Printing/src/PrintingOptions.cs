using System;

using ElbeVio.Pos.Data;
using ElbeVio.Pos.Printing.EscPos;

namespace ElbeVio.Pos.Printing;

/// <see cref="PrintingOptions"/>
/// <remarks>
/// The host-overridable knobs of the printing module. Every property has a
/// default, so a host overrides only what it keeps in config and an empty
/// <see cref="PrintingOptions"/> is a complete configuration.
/// </remarks>
public sealed class PrintingOptions
{
	/// <summary>
	/// The data directory; the printer settings file goes here unless
	/// <see cref="SettingsFileName"/> is an absolute path.
	/// </summary>
	public string DataDirectory { get; set; } = PosDataPaths.DefaultDataDirectory();

	/// <summary>The file name, or a full path, of the machine printer config.</summary>
	public string SettingsFileName { get; set; } = "printer.json";

	/// <summary>
	/// The drop directory the file transport writes into when the printer
	/// config has none. <c>null</c> until the host sets one.
	/// </summary>
	public string DefaultFileDirectory { get; set; } = null;

	/// <summary>The module size of the receipt QR code.</summary>
	public int QrModuleSize { get; set; } = 5;

	/// <summary>The timeout for network printer connections.</summary>
	public TimeSpan NetworkTimeout { get; set; } = TimeSpan.FromSeconds(5);

	/// <summary>Which Verifactu environment the receipt QR targets.</summary>
	public VerifactuQrEnvironment VerifactuEnvironment { get; set; }

	/// <summary>Blank lines fed before the cut.</summary>
	public int FeedLinesBeforeCut { get; set; } = 4;

	/// <summary>
	/// The device's character code table (ESC <c>t</c>); see
	/// <see cref="PrinterSettings.CodePageTable"/>.
	/// </summary>
	public byte CodePageTable { get; set; } = EscPosBuilder.CodePagePc858;

	/// <summary>
	/// Which drawer pin receives the kick pulse.
	/// </summary>
	public DrawerPin DrawerPin { get; set; }

	/// <summary>
	/// Pulse both drawer pins in one send. Turn on when the drawer's pin is
	/// unknown; <c>OpenDrawerOnCash=false</c> remains the hard off switch
	/// either way.
	/// </summary>
	public bool DrawerBothPins { get; set; }

	/// <summary>
	/// Whether jobs cancel Kanji mode (<c>ESC q n</c>). See
	/// <see cref="PrinterSettings.CancelKanjiMode"/>.
	/// </summary>
	public bool CancelKanjiMode { get; set; }
}
