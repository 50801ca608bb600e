using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Printing.EscPos;
using ElbeVio.Pos.Printing.Rendering;

namespace ElbeVio.Pos.Printing;

/// <summary>
/// Immutable snapshot of every printer setting, taken when a job begins. Carrying the
/// resolved profile through an impression (instead of reading settings repeatedly) makes a
/// ticket reproducible: the preview shows exactly what will print, even if the operator edits
/// Settings a second later. Built once per job by <see cref="From"/>.
/// </summary>
public sealed record PrintProfile
{
    /// <summary>The selectable column counts.</summary>
    public static readonly IReadOnlyList<int> ColumnChoices = [32, 42, 48];

    /// <summary>Which rendering path the job uses.</summary>
    public PrintMode Mode { get; init; } = PrintMode.EscPosText;

    public PaperWidth Paper { get; init; } = PaperWidth.Mm80;

    /// <summary>Characters per line.</summary>
    public int Columns { get; init; } = 48;

    /// <summary>ESC t n table for the default code page.</summary>
    public byte CodePageTable { get; init; } = EscPosBuilder.CodePagePc858;

    /// <summary>Whether to cancel kanji mode at job start.</summary>
    public bool CancelKanjiMode { get; init; }

    /// <summary>Blank feed lines before cutting.</summary>
    public int FeedLinesBeforeCut { get; init; } = 4;

    /// <summary>
    /// Drawer pin choice comes only from the options, never from the printer settings.
    /// </summary>
    public DrawerPin DrawerPin { get; init; } = DrawerPin.Pin2;
    public bool DrawerBothPins { get; init; }

    /// <summary>The ESC p drawer pulse ON time, one unit ≈ 2 ms.</summary>
    public byte DrawerOnTime { get; init; } = 25;

    /// <summary>QR module size.</summary>
    public int QrModuleSize { get; init; } = 5;

    /// <summary>Which Verifactu registry each printed QR points to.</summary>
    public VerifactuQrEnvironment QrEnvironment { get; init; } = VerifactuQrEnvironment.Production;

    /// <summary>Raster width in dots — what images and the WYSIWYG image path render to.</summary>
    public int WidthDots => TicketImageRenderer.WidthFor(Columns);

    /// <summary>Drawer pulse length in milliseconds.</summary>
    public int DrawerPulseMs => DrawerOnTime * 2;

    /// <summary>
    /// Resolves the active profile: a printer setting that is set wins over the defaults in the
    /// options, and a null field means "no opinion here". The chosen width is then validated
    /// against the paper.
    /// </summary>
    public static PrintProfile From(PrinterSettings settings, PrintingOptions options)
    {
        // Both arguments are read on every path, so a null one fails here and not partway through
        // building the profile.
        ArgumentNullException.ThrowIfNull(settings);
        ArgumentNullException.ThrowIfNull(options);

        // DrawerOnTime is in 2 ms units. A missing pulse length defaults to 50 ms, which gives 25.
        // The clamp keeps it between 5 and 250, so 3 ms becomes 10 ms and 600 ms becomes 500 ms.
        // An undefined Mode value falls back to EscPosText text printing. Paper is taken as
        // stored, and Columns is then checked against it.
        return new PrintProfile
        {
            Mode = Enum.IsDefined(settings.Mode) ? settings.Mode : PrintMode.EscPosText,
            Paper = settings.Paper,
            Columns = ResolveColumns(settings.Paper, settings.Columns),
            CodePageTable = settings.CodePageTable ?? options.CodePageTable,
            CancelKanjiMode = settings.CancelKanjiMode ?? options.CancelKanjiMode,
            FeedLinesBeforeCut = Math.Clamp(settings.FeedLinesBeforeCut ?? options.FeedLinesBeforeCut, 0, 20),
            DrawerPin = options.DrawerPin,
            DrawerBothPins = options.DrawerBothPins,
            DrawerOnTime = (byte)Math.Clamp((settings.DrawerPulseMs ?? 50) / 2, 5, 250),
            QrModuleSize = Math.Clamp(settings.QrModuleSize ?? options.QrModuleSize, 1, 16),
            QrEnvironment = options.VerifactuEnvironment,
        };
    }

    /// <summary>Chooses columns for a paper: keeps a valid choice, otherwise the paper's own.</summary>
    public static int ResolveColumns(PaperWidth paper, int? requested)
    {
        // The fallback is computed first, so every rejected request resolves to the same
        // paper-derived value.
        var fallback = TextLayout.ColumnsFor(paper);
        // A null request, or any count outside 32, 42 or 48, gets the paper's own column count.
        if (requested is not int columns || !ColumnChoices.Contains(columns)) return fallback;

        // A width wider than the paper's head falls back rather than letting the image path
        // fail at print time.
        var maxDots = paper == PaperWidth.Mm58 ? 384 : 576;
        // 58 mm heads take at most 384 dots and every other paper takes 576. A column count whose
        // raster is wider than that reverts to the paper's default.
        return TicketImageRenderer.WidthFor(columns) > maxDots ? fallback : columns;
    }

    /// <summary>Display name for a mode — the raw enum text is jargon on a till screen.</summary>
    public static string ModeName(PrintMode mode) => mode switch
    {
        PrintMode.EscPosImage => "Imagen ESC/POS",
        PrintMode.WindowsDriver => "Controlador de Windows (gráfico)",
        _ => "Texto ESC/POS",
    };
}
