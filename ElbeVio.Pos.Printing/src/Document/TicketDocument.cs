using ElbeVio.Pos.Printing.EscPos;

namespace ElbeVio.Pos.Printing.Document;

/// <summary>
/// One rendered ticket, ready to write to a device or to a preview window.
/// </summary>
public sealed class TicketDocument
{
    public TicketDocument(PaperWidth paper, int columns, IReadOnlyList<TicketOp> ops)
    {
        Paper = paper;
        Columns = columns;
        Ops = ops;
    }

    /// <summary>The paper the layout was fitted to.</summary>
    public PaperWidth Paper { get; }

    /// <summary>Character columns across the page at the printer's base font.</summary>
    public int Columns { get; }

    /// <summary>The steps, in print order.</summary>
    public IReadOnlyList<TicketOp> Ops { get; }

    /// <summary>Whether anything on the page draws, as opposed to control steps alone.</summary>
    public bool HasPrintableContent => Ops.Any(o => o is TextOp or NewLineOp or SeparatorOp or QrOp or ImageOp or FeedOp);

    /// <summary>The drawer kicks the page asks for, in the order they fire.</summary>
    public IReadOnlyList<DrawerOp> DrawerPulses => [.. Ops.OfType<DrawerOp>()];

    /// <summary>
    /// Runs the ops through the state machine their stateful ones describe and
    /// collects what comes out, one block per line the page prints. A preview
    /// window reads that instead of parsing escpos bytes back apart: the byte
    /// stream is the wire format, and treating it as the data model too is how
    /// control codes start showing up on the screen as noise.
    /// </summary>
    public IReadOnlyList<TicketBlock> ToBlocks()
    {
        var blocks = new List<TicketBlock>();
        // The spans of the line still open; they become a block only at a newline, a separator or
        // a flush.
        var spans = new List<TicketSpan>();

        // A new page is a new printer: the device reprints its default on
        // initialise, and a preview that kept the last page's bold would not
        // match the paper.
        var align = TextAlign.Left;
        var bold = false;
        var wide = false;
        var tall = false;

        foreach (var op in Ops)
        {
            switch (op)
            {
                case InitializeOp:
                    // Pending spans are kept, so text already on the line keeps the style it was
                    // written in.
                    align = TextAlign.Left;
                    wide = tall = bold = false;
                    break;

                case AlignOp { Align: var requested }:
                    // Alignment is read when the line is flushed, so the last AlignOp before the
                    // newline sets it for the whole line.
                    align = requested;
                    break;

                case BoldOp { On: var on }:
                    bold = on;
                    break;

                case SizeOp { DoubleWidth: var doubleWidth, DoubleHeight: var doubleHeight }:
                    wide = doubleWidth;
                    tall = doubleHeight;
                    break;

                case TextOp { Text: var text }:
                    var printable = Cp858.Printable(text);
                    if (printable.Length == 0)
                    {
                        // Matches the encoder, which skips the write and the
                        // line feed both: a step that printed nothing should
                        // not force the line below it to the end.
                        break;
                    }
                    spans.Add(new TicketSpan(printable, bold, wide, tall));
                    break;

                case NewLineOp:
                    // With no spans this still adds a block, an empty TextLineBlock, which is how
                    // a bare newline shows as a blank line.
                    FlushLine(ref blocks, ref spans, align, tall);
                    break;

                case SeparatorOp { Count: var count, Char: var fill }:
                    if (spans.Count > 0)
                    {
                        // The device line-feeds before a separator, which is
                        // why no byte image draws one mid-line: a rule that
                        // follows text starts its own line.
                        spans.Add(new TicketSpan(new string(fill, count), bold, wide, tall));
                        FlushLine(ref blocks, ref spans, align, tall);
                    }
                    else
                    {
                        blocks.Add(new SeparatorBlock(fill, count, tall));
                    }
                    break;

                case FeedOp { Lines: var lines }:
                    // A zero-line feed still ends the pending line but adds no block.
                    FlushSpans(ref blocks, ref spans, align, tall);
                    if (lines > 0)
                    {
                        blocks.Add(new FeedBlock(lines));
                    }
                    break;

                case QrOp { Data: var data, ModuleSize: var module, ErrorCorrection: var level }:
                    FlushSpans(ref blocks, ref spans, align, tall);
                    blocks.Add(new QrBlock(data, module, level, align));
                    break;

                case ImageOp { Image: var image }:
                    FlushSpans(ref blocks, ref spans, align, tall);
                    blocks.Add(new ImageBlock(image, align));
                    break;

                case CutOp { Mode: var cut }:
                    FlushSpans(ref blocks, ref spans, align, tall);
                    blocks.Add(new CutBlock(cut));
                    break;

                // No flush here, so the drawer block lands before the text line it was issued in
                // the middle of.
                case DrawerOp { Pin: var pin, OnTime: var on, OffTime: var off }:
                    blocks.Add(new DrawerBlock(pin, on, off));
                    break;
            }
        }

        // Without this, text after the last newline would be dropped from the preview.
        FlushSpans(ref blocks, ref spans, align, tall);
        return blocks;
    }

    /// <summary>Ends the line in <paramref name="spans"/>, or prints a blank line when there is nothing on it.</summary>
    private static void FlushLine(ref List<TicketBlock> blocks, ref List<TicketSpan> spans, TextAlign align, bool tall)
    {
        // The row is tall if the current size is tall or any span was written tall. For example, a
        // tall heading, then SizeOp off, then a newline still gives a double-height row.
        blocks.Add(new TextLineBlock(spans.ToArray(), align, tall || spans.Any(span => span.DoubleHeight)));
        spans.Clear();
    }

    /// <summary>Flushes a pending line so the next block starts on its own line. No feed is added.</summary>
    private static void FlushSpans(ref List<TicketBlock> blocks, ref List<TicketSpan> spans, TextAlign align, bool tall)
    {
        if (spans.Count > 0)
        {
            FlushLine(ref blocks, ref spans, align, tall);
        }
    }
}
