using System;
using System.Globalization;
using System.IO;
using Avalonia.Media.Imaging;
using ElbeVio.Pos.Printing;
using SkiaSharp;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>
/// Turns a <see cref="TicketPreview"/> into something Avalonia can display.
/// </summary>
public static class TicketPreviewImages
{
    /// <summary>
    /// Renders the preview to PNG once and loads it as an Avalonia bitmap.
    /// </summary>
    public static Bitmap ToBitmap(TicketPreview preview)
    {
        ArgumentNullException.ThrowIfNull(preview);

        // Renders at scale 1, so the bitmap matches the preview's own pixel size; the PNG bytes
        // are decoded once from memory.
        var image = preview.ToPng(1);
        using var memory = new MemoryStream(image);
        return new Bitmap(memory);
    }

    /// <summary>
    /// A caption naming the paper width, the column count and the print mode. When printer settings
    /// are given, the mode shown is the one the printer will actually use.
    /// </summary>
    public static string Caption(TicketPreview preview, PrinterSettings? settings = null)
    {
        ArgumentNullException.ThrowIfNull(preview);

        PrintProfile profile = preview.Profile;
        // Without settings the caption shows the profile's requested mode; with settings it shows
        // what ReceiptPrinter will really use, which can differ from the profile.
        PrintMode effective = settings is null
            ? profile.Mode
            : ReceiptPrinter.EffectiveMode(settings, profile);

        // The paper enum's numeric value is printed as the width in millimetres, and the column
        // count uses invariant culture so the caption reads the same whatever the system locale.
        return $"{(int)profile.Paper} mm · {profile.Columns.ToString(CultureInfo.InvariantCulture)} columnas "
            + $"· {PrintProfile.ModeName(effective)}";
    }
}
