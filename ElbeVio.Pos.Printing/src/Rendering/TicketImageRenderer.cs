/*
 * Turns a ticket document into a black-and-white raster image for a receipt printer. Render sizes
 * the paper from the column count (or an explicit width in dots) and asks a Layout to measure
 * every block into a vertical list of items. It then paints those items in order onto a white
 * bitmap and hands the bitmap to TicketImage with a threshold. Cut and drawer blocks take up no
 * space and are returned as marks at their y position. QR sizing and matrix generation are public
 * static helpers that Measure calls, so the height it reserves matches what Draw paints.
 */
using ElbeVio.Pos.Printing.Document;
using ElbeVio.Pos.Printing.EscPos;
using QRCoder;
using SkiaSharp;

namespace ElbeVio.Pos.Printing.Rendering;

public static class TicketImageRenderer
{
    /// <summary>
    /// Horizontal dots per text column, so a 48-column ticket is 576 dots wide and a 32-column
    /// ticket is 384.
    /// </summary>
    public const int DotsPerColumn = 12;
    public const int LineHeight = 30;
    public const int MinQrDots = 240;
    public const int MaxQrDots = 320;
    private const int TallLineHeight = 54;
    private const float FontSize = 21f;
    private const int Baseline = 22;
    private const int QrMargin = 8;

    public static int WidthFor(int columns) => columns * DotsPerColumn;

    /// <summary>
    /// Holds the paper geometry and a glyph-width cache for one render, so a single instance must
    /// serve both the Measure pass and every Draw call.
    /// </summary>
    private sealed class Layout
    {
        private readonly TicketDocument _document;
        private readonly int _width;
        private readonly int _columns;
        /// <summary>
        /// Dots per column as a float, so an explicit WidthDots that is not a multiple of the
        /// column count still spreads the columns across the full width.
        /// </summary>
        private readonly float _cell;
        /// <summary>
        /// Glyph ink widths keyed on the character and boldness; font size is a constant, so these
        /// two values are enough to identify a measurement.
        /// </summary>
        private readonly Dictionary<(char, bool), float> _advances = new();

        public Layout(TicketDocument document, int width)
        {
            _document = document;
            _width = width;
            _columns = document.Columns;
            _cell = (float)_width / document.Columns;
        }

        /// <summary>
        /// Determines the y extent of every renderable block.
        /// </summary>
        public List<Item> Measure()
        {
            var items = new List<Item>();
            // Running top edge; each block starts where the previous one ended, giving a gapless
            // vertical stack.
            var y = 0;
            foreach (var block in _document.ToBlocks())
            {
                switch (block)
                {
                    case TextLineBlock line:
                        foreach (var row in SplitRows(line))
                        {
                            var height = row.DoubleHeight ? TallLineHeight : LineHeight;
                            items.Add(new Item(row, y, height));
                            y += height;
                        }
                        break;
                    case SeparatorBlock sep:
                    {
                        var height = sep.DoubleHeight ? TallLineHeight : LineHeight;
                        items.Add(new Item(sep, y, height));
                        y += height;
                        break;
                    }
                    case FeedBlock feed:
                        // A feed is blank space of whole line heights and draws nothing.
                        items.Add(new Item(feed, y, feed.Lines * LineHeight));
                        y += feed.Lines * LineHeight;
                        break;
                    case QrBlock qr:
                    {
                        var matrix = QrMatrix(qr.Data, qr.ErrorCorrection);
                        var size = matrix.GetLength(0);
                        // The matrix and module size are computed here and stored in the item's
                        // payload, so Draw reuses them instead of generating the code again.
                        var module = QrModuleDots(size, qr.ModuleSize, _width);
                        // QrMargin is added above and below the symbol, for example a 25-module
                        // code at 10 dots per module takes 250 + 16 = 266 dots.
                        var height = size * module + QrMargin * 2;
                        items.Add(new Item(qr, y, height, (matrix, module)));
                        y += height;
                        break;
                    }
                    case ImageBlock image:
                        items.Add(new Item(image, y, image.Image.Height));
                        y += image.Image.Height;
                        break;
                    case CutBlock or DrawerBlock:
                        // Zero height keeps the next block at the same y, so the mark records the
                        // exact point between the blocks around it.
                        items.Add(new Item(block, y, 0));
                        break;
                }
            }

            return items;
        }

        /// <summary>
        /// Lines with more cells than the paper can hold are split into several rows,
        /// preserving the spans and their styles.
        /// </summary>
        private IEnumerable<TextLineBlock> SplitRows(TextLineBlock line)
        {
            // Fast path: a line that fits is returned unchanged, keeping its own DoubleHeight
            // flag.
            if (line.Spans.Sum(s => s.Text.Length * (s.DoubleWidth ? 2 : 1)) <= _columns)
            {
                yield return line;
                yield break;
            }

            // The cell count carries over from span to span, so a row can be filled by several
            // spans and can also break right at a span boundary.
            var cells = 0;
            var row = new List<TicketSpan>();
            foreach (var span in line.Spans)
            {
                var width = span.DoubleWidth ? 2 : 1;
                var offset = 0;
                // Always place enough glyphs on each row to advance, including paired double-size glyphs.
                for (var index = 0; index < span.Text.Length; index++)
                {
                    // Breaks only once at least one glyph has been taken since the last break,
                    // either of this span (index > offset) or of earlier spans on the row. Without
                    // that check, a double-width glyph on a one-column paper would return empty
                    // rows forever.
                    if (cells + width > _columns && (index > offset || row.Count > 0))
                    {
                        if (index > offset)
                        {
                            // Example on 4 columns with a single-width span "abcdef": at index 4
                            // the count is 4, so "abcd" closes the row, offset moves to 4, and
                            // "ef" is added after the loop.
                            row.Add(span with { Text = span.Text[offset..index] });
                        }

                        // Each row's DoubleHeight is worked out again from only the spans it
                        // holds, so only rows that hold a double-height span get the taller line
                        // height.
                        yield return new TextLineBlock([.. row], line.Align, row.Any(s => s.DoubleHeight));
                        row.Clear();
                        cells = 0;
                        offset = index;
                    }

                    cells += width;
                }

                if (offset < span.Text.Length)
                {
                    row.Add(span with { Text = span.Text[offset..] });
                }
            }

            if (row.Count > 0)
            {
                yield return new TextLineBlock([.. row], line.Align, row.Any(s => s.DoubleHeight));
            }
        }

        public void Draw(SKCanvas canvas, Item item)
        {
            switch (item.Block)
            {
                case TextLineBlock line:
                    DrawLine(canvas, line, item.Top);
                    break;
                case SeparatorBlock sep:
                    DrawSeparator(canvas, sep, item.Top, item.Height);
                    break;
                case QrBlock qr:
                    // Unpacks the tuple stored by Measure for QR items; only QR items carry a
                    // payload.
                    var (matrix, module) = ((bool[,], int))item.Payload!;
                    DrawQr(canvas, matrix, module, qr.Align, item.Top + QrMargin);
                    break;
                case ImageBlock image:
                    DrawImage(canvas, image, item.Top);
                    break;
            }
        }

        private void DrawLine(SKCanvas canvas, TextLineBlock line, int top)
        {
            if (line.Spans.Count == 0)
            {
                return;
            }

            var totalCells = line.Spans.Sum(s => s.Text.Length * (s.DoubleWidth ? 2 : 1));
            // Centre and right offsets are clamped at zero, so text wider than the paper starts at
            // the left edge and does not shift off the canvas.
            var start = line.Align switch
            {
                TextAlign.Center => Math.Max(0f, (_width - totalCells * _cell) / 2f),
                TextAlign.Right => Math.Max(0f, _width - totalCells * _cell),
                _ => 0f
            };
            var x = start;
            // Double-height text has its baseline doubled to 44 so the vertically scaled glyphs
            // stay inside their 54-dot row.
            var y = top + (line.DoubleHeight ? Baseline * 2 : Baseline);

            using var paint = new SKPaint
            {
                Color = SKColors.Black,
                IsAntialias = true
            };
            foreach (var span in line.Spans)
            {
                using var font = new SKFont(span.Bold ? TicketFonts.Bold : TicketFonts.Regular, FontSize)
                {
                    Edging = SKFontEdging.Antialias,
                    Subpixel = true,
                    Hinting = SKFontHinting.Slight
                };
                var horizontal = span.DoubleWidth ? 2f : 1f;
                var vertical = span.DoubleHeight ? 2f : 1f;

                // Keep the density invariant by drawing each logical glyph within exactly one
                // cell, scaling larger glyphs from a local transform rather than advancing
                // monospace cells by the proportional ink advance.
                var cellWidth = _cell * horizontal;
                foreach (var c in span.Text)
                {
                    // Spaces only move the pen one cell, with no glyph measured or drawn.
                    if (c == ' ')
                    {
                        x += cellWidth;
                        continue;
                    }

                    var inkWidth = Advance(font, c, span.Bold);
                    // Glyphs may fill at most 94% of their cell. Example with a 12-dot cell at
                    // double width: the cell is 24 and the limit 22.56, so a 12-dot glyph (24
                    // after scaling) is shrunk by 0.94 and centred 0.72 dots in from the cell's
                    // left edge.
                    var availableWidth = cellWidth * 0.94f;
                    var additionalShrink = inkWidth * horizontal > availableWidth
                        ? availableWidth / (inkWidth * horizontal)
                        : 1f;
                    var resultingInkWidth = inkWidth * horizontal * additionalShrink;
                    // Save and Restore keep each glyph's translate and scale from piling up onto
                    // the next glyph.
                    canvas.Save();
                    canvas.Translate(x + (cellWidth - resultingInkWidth) / 2f, y);
                    canvas.Scale(horizontal * additionalShrink, vertical);
                    canvas.DrawText(c.ToString(), 0, 0, SKTextAlign.Left, font, paint);
                    canvas.Restore();
                    x += cellWidth;
                }
            }
        }

        private float Advance(SKFont font, char c, bool bold)
        {
            if (!_advances.TryGetValue((c, bold), out var width))
            {
                width = font.MeasureText(c.ToString());
                _advances[(c, bold)] = width;
            }

            return width;
        }

        private void DrawSeparator(SKCanvas canvas, SeparatorBlock sep, int top, int height)
        {
            using var paint = new SKPaint { Color = SKColors.Black, IsAntialias = false, Style = SKPaintStyle.Fill };
            // Separator length is the character count in cells, rounded and capped at the paper
            // width.
            var width = Math.Min(_width, (int)Math.Round(sep.Count * _cell));
            // Bars are centred on the middle of the item's height, so a double-height separator
            // puts its rule further down.
            var middle = top + height / 2;
            switch (sep.Char)
            {
                case '-':
                    // Two-dot rule across the separator width.
                    canvas.DrawRect(0f, middle - 1, width, 2, paint);
                    break;
                case '=':
                    // Double rule: two 2-dot bars four dots apart.
                    canvas.DrawRect(0f, middle - 4, width, 2, paint);
                    canvas.DrawRect(0f, middle + 2, width, 2, paint);
                    break;
                default:
                    // Any other separator character is drawn as a left-aligned text line of that
                    // character repeated Count times.
                    DrawLine(
                        canvas,
                        new TextLineBlock([new TicketSpan(new string(sep.Char, sep.Count), false, false, sep.DoubleHeight)], TextAlign.Left, sep.DoubleHeight),
                        top);
                    break;
            }
        }

        private void DrawQr(SKCanvas canvas, bool[,] matrix, int module, TextAlign align, int top)
        {
            var size = matrix.GetLength(0);
            // Alignment uses the symbol's extent alone; the vertical margin is already added to
            // top by Draw.
            var extent = size * module;
            var left = align switch
            {
                TextAlign.Center => (_width - extent) / 2,
                TextAlign.Right => _width - extent,
                _ => 0
            };
            using var paint = new SKPaint { Color = SKColors.Black, IsAntialias = false, Style = SKPaintStyle.Fill };
            for (var y = 0; y < size; y++)
            {
                for (var x = 0; x < size; x++)
                {
                    // The matrix is indexed [x, y], matching how QrMatrix fills it.
                    if (matrix[x, y])
                    {
                        canvas.DrawRect(left + x * module, top + y * module, module, module, paint);
                    }
                }
            }
        }

        private void DrawImage(SKCanvas canvas, ImageBlock block, int top)
        {
            var image = block.Image;
            var left = block.Align switch
            {
                TextAlign.Center => (_width - image.Width) / 2,
                TextAlign.Right => _width - image.Width,
                _ => 0
            };
            using var paint = new SKPaint { Color = SKColors.Black, IsAntialias = false };
            for (var y = 0; y < image.Height; y++)
            {
                for (var x = 0; x < image.Width; x++)
                {
                    if (image.IsBlack(x, y))
                    {
                        // Each black pixel becomes a 1×1 rectangle, so the image is copied dot for
                        // dot with no scaling.
                        canvas.DrawRect(left + x, top + y, 1, 1, paint);
                    }
                }
            }
        }
    }

    /// <summary>
    /// One measured block: its top y, its height in dots, and for QR blocks the matrix and module
    /// size as a (bool[,], int) tuple.
    /// </summary>
    private sealed record Item(TicketBlock Block, int Top, int Height, object? Payload = null);

    /// <summary>
    /// Renders the document onto a white bitmap sized to the configured paper width.
    /// </summary>
    public static TicketImage Render(TicketDocument document, TicketImageOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(document);
        options ??= new TicketImageOptions();
        // A positive WidthDots overrides the width derived from the column count.
        var width = options.WidthDots > 0 ? options.WidthDots : WidthFor(document.Columns);
        var layout = new Layout(document, width);
        var items = layout.Measure();
        // Bitmap height is the lowest bottom edge among all items; with no items it is zero.
        var height = items.Count == 0 ? 0 : items.Max(i => i.Top + i.Height);
        // Marks are collected before the empty check, so a ticket with only a cut still returns
        // its mark.
        var marks = items
            .Where(i => i.Block is CutBlock or DrawerBlock)
            .Select(i => new TicketImageMark(i.Top, i.Block))
            .ToList();

        // A zero-height ticket skips creating the bitmap and returns an empty pixel buffer with
        // the marks.
        if (height == 0)
        {
            return new TicketImage(width, 0, [], marks);
        }

        using var bitmap = new SKBitmap(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Unpremul));
        using (var canvas = new SKCanvas(bitmap))
        {
            // The white clear matters because the drawing steps only ever paint black.
            canvas.Clear(SKColors.White);
            foreach (var item in items)
            {
                layout.Draw(canvas, item);
            }
        }

        return TicketImage.FromBitmap(bitmap, options.Threshold, marks);
    }

    /// <summary>
    /// Module size that keeps the QR code scannable: at least <see cref="MinQrDots"/> dots per side,
    /// no larger than the requested module size, and capped at <see cref="MaxQrDots"/> and the paper width.
    /// </summary>
    public static int QrModuleDots(int modules, int requested, int widthDots)
    {
        // A requested size of zero or less is treated as 1.
        var module = Math.Max(1, requested);
        if (module * modules < MinQrDots)
        {
            // Ceiling division to reach MinQrDots. For 25 modules requesting 4 dots: 100 < 240, so
            // module becomes 264 / 25 = 10, which gives 250 dots and can exceed the requested
            // size.
            module = (MinQrDots + modules - 1) / modules;
        }

        var cap = Math.Min(MaxQrDots, widthDots);
        // Steps down until the symbol fits under the lower of MaxQrDots and the paper width. It
        // stops at 1, so a code with more modules than the cap still comes out wider than the cap.
        while (module > 1 && module * modules > cap)
        {
            module--;
        }

        return module;
    }

    public static bool[,] QrMatrix(string data, QrErrorCorrection errorCorrection)
    {
        // Levels not listed fall back to medium error correction.
        var level = errorCorrection switch
        {
            QrErrorCorrection.L => QRCodeGenerator.ECCLevel.L,
            QrErrorCorrection.Q => QRCodeGenerator.ECCLevel.Q,
            QrErrorCorrection.H => QRCodeGenerator.ECCLevel.H,
            _ => QRCodeGenerator.ECCLevel.M
        };
        // The text is encoded as UTF-8 bytes before the code is generated.
        using var qrData = QRCodeGenerator.GenerateQrCode(System.Text.Encoding.UTF8.GetBytes(data), level);
        // A QR symbol of version v is 17 + 4v modules per side.
        var size = 17 + 4 * qrData.Version;
        var modules = qrData.ModuleMatrix;
        // QRCoder's module matrix includes a border around the symbol; the offset trims it equally
        // on every side so only the symbol itself is returned.
        var offset = (modules.Count - size) / 2;
        var matrix = new bool[size, size];
        for (var y = 0; y < size; y++)
        {
            for (var x = 0; x < size; x++)
            {
                // Rows of the generated matrix are indexed by y and their bits by x, and both are
                // copied into the [x, y] layout DrawQr reads.
                matrix[x, y] = modules[y + offset][x + offset];
            }
        }

        return matrix;
    }
}
