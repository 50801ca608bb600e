namespace ElbeVio.Pos.Printing.Windows;

using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using ElbeVio.Pos.Printing.Document;
using ElbeVio.Pos.Printing.Rendering;
using ElbeVio.Pos.Printing.Transports;

/// <summary>
/// Implementación de <see cref="IWindowsGraphicsPrinter"/> sobre GDI (<c>System.Drawing.Printing</c>, «ligada a Windows»).
/// Dibuja el ticket por el controlador de la impresora nombrada sin interpolación ni suavizado, para que el color de
/// cada píxel no se reinterprete: blanco y negro netos.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class WindowsGdiPrinter : IWindowsGraphicsPrinter, IPrinterDiagnostics
{
    /// <inheritdoc />
    public Task PrintAsync(string printerName, TicketImage image, string jobName, CancellationToken ct = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(printerName);
        ArgumentNullException.ThrowIfNull(image);
        // The GDI print is synchronous and blocking, so it runs on the thread pool; the token only
        // prevents it from starting.
        return Task.Run(() => Print(printerName, image, jobName), ct);
    }

    private static void Print(string printerName, TicketImage image, string jobName)
    {
        // Una venta sin productos físicos (solo cajón): no hay nada que dibujar y el driver aceptaría un trabajo vacío
        // como «impreso» sin mover ni una línea. El cajón va en otro trabajo aparte.
        if (image.Height == 0)
        {
            return;
        }

        try
        {
            // The bitmap is built from a 1:1 PNG so each source pixel maps to one image pixel when
            // slicing by rows.
            using var stream = new MemoryStream(image.ToPng(scale: 1));
            using var bitmap = new Bitmap(stream);
            using var document = new PrintDocument();
            document.PrinterSettings.PrinterName = printerName;
            // An unknown printer name leaves the settings invalid instead of throwing, so it is
            // checked explicitly.
            if (!document.PrinterSettings.IsValid)
            {
                throw new PrinterTransportException($"No se encuentra la impresora \"{printerName}\" en Windows.");
            }

            document.DocumentName = string.IsNullOrWhiteSpace(jobName) ? "ElbeVio POS" : "ElbeVio " + jobName;
            // Sin diálogo de progreso de impresión.
            document.PrintController = new StandardPrintController();
            document.OriginAtMargins = false;
            var page = document.DefaultPageSettings;
            page.Landscape = false;
            page.Margins = new Margins(0, 0, 0, 0);
            // Se pide el papel a la medida del ticket.
            TryRollLength(page, image);
            // Las páginas se parten por el área imprimible que reporta el driver y, si cae antes, por el siguiente
            // corte del ticket.
            var breaks = image.Marks
                .Where(m => m.Block is CutBlock && m.Row > 0 && m.Row < image.Height)
                .Select(m => m.Row).Distinct().Order().ToList();
            var offset = 0;
            document.PrintPage += (_, e) =>
            {
                var g = e.Graphics!;
                var area = e.PageSettings!.PrintableArea;
                // The scale fits the bitmap width to the printable width; e.g. 576 px into 288
                // units gives 0.5, so a 1000-unit page height holds 2000 rows.
                var scale = area.Width / bitmap.Width;
                // At least one row per page, so a tiny printable area still advances and the loop
                // ends.
                var pageRows = Math.Max(1, (int)Math.Floor(area.Height / scale));
                var end = Math.Min(bitmap.Height, offset + pageRows);
                // With no later cut FirstOrDefault returns 0, which the following check treats as
                // no cut.
                var cut = breaks.FirstOrDefault(p => p > offset);
                if (cut > 0 && cut < end)
                {
                    end = cut;
                }

                var sliceRows = end - offset;
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                g.DrawImage(
                    bitmap,
                    new RectangleF(0, 0, area.Width, sliceRows * scale),
                    new RectangleF(0, offset, bitmap.Width, sliceRows),
                    GraphicsUnit.Pixel);
                offset = end;
                // Pages continue until every bitmap row has been drawn.
                e.HasMorePages = offset < bitmap.Height;
            };
            document.Print();
        }
        catch (PrinterTransportException)
        {
            throw;
        }
        catch (Exception ex) when (ex is InvalidPrinterException or Win32Exception or ExternalException or ArgumentException or InvalidOperationException)
        {
            throw new PrinterTransportException(
                "El controlador de \"" + printerName + "\" no ha podido imprimir: " + ex.Message,
                ex);
        }
    }

    /// <summary>
    /// Ajusta el largo del papel al tamaño natural del ticket, conservando el ANCHO que reporta el driver y sumando
    /// los márgenes no imprimibles superior e inferior. Un tamaño inválido se traga en silencio y se imprime a como
    /// quede (el corte por páginas evita perder nada).
    /// </summary>
    private static void TryRollLength(PageSettings page, TicketImage image)
    {
        try
        {
            var width = page.PaperSize.Width;
            var area = page.PrintableArea;
            if (width <= 0 || area.Width <= 0)
            {
                return;
            }

            // Image height scaled to printable width, plus top and bottom unprintable margins,
            // rounded up and plus one; e.g. 2000 rows at scale 0.5 with margins 10 and 10 gives
            // 1021.
            var height = (int)Math.Ceiling(image.Height * (area.Width / image.Width) + area.Y + Math.Max(0, page.PaperSize.Height - area.Bottom)) + 1;
            // A floor of 100 keeps the paper from being set to a very short length for small
            // tickets.
            page.PaperSize = new("ElbeVio ticket", width, Math.Max(height, 100));
        }
        catch (Exception ex) when (ex is ArgumentException or InvalidPrinterException or Win32Exception)
        {
            // el papel queda como lo puso el driver
        }
    }

    /// <inheritdoc />
    public PrinterDriverInfo? GetDriverInfo(string printerName)
    {
        if (string.IsNullOrWhiteSpace(printerName))
        {
            return null;
        }

        try
        {
            var info = Winspool.GetDriverDetails(printerName);
            if (info is null)
            {
                return null;
            }

            double? paperMm = null, widthMm = null;
            try
            {
                var settings = new PrinterSettings { PrinterName = printerName };
                if (settings.IsValid)
                {
                    var page = settings.DefaultPageSettings;
                    // Paper sizes are in hundredths of an inch, so multiplying by 0.254 gives
                    // millimetres; e.g. 315 becomes 80.01 mm.
                    paperMm = page.PaperSize.Width * 0.254;
                    widthMm = page.PrintableArea.Width * 0.254;
                }
            }
            catch (Exception ex) when (ex is InvalidPrinterException or Win32Exception or ArgumentException)
            {
                // sin tamaño legible: se conserva lo que sí reportó el driver
            }

            // Size fields stay null when the page settings could not be read; the rest of the
            // driver details are kept.
            return info with { PaperWidthMm = paperMm, PrintableWidthMm = widthMm };
        }
        catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException or Win32Exception)
        {
            // Sin el punto de entrada nativo no se fabrica un diagnóstico.
            return null;
        }
    }
}
