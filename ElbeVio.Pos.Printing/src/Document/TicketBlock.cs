using ElbeVio.Pos.Printing.EscPos;
using ElbeVio.Pos.Printing.Rendering;

namespace ElbeVio.Pos.Printing.Document;

/// <summary>
/// One unit of a ticket, at the granularity a preview can draw: a line of text whose spans
/// share a style, a rule, or any one of the printers' native blocks.
/// </summary>
public abstract record TicketBlock;

/// <summary>A styled run of text within <see cref="TextLineBlock"/>.</summary>
public sealed record TicketSpan(string Text, bool Bold, bool DoubleWidth, bool DoubleHeight);

/// <summary>
/// One printed line, however many styles it is made of: a right-aligned column beside a
/// double-height heading is one line with two spans, which is exactly what the paper shows.
/// </summary>
/// <param name="DoubleHeight">Whether the row prints at double height.</param>
public sealed record TextLineBlock(IReadOnlyList<TicketSpan> Spans, TextAlign Align, bool DoubleHeight) : TicketBlock;

/// <summary>A rule, <see cref="Char"/> repeated <see cref="Count"/> times.</summary>
/// <param name="DoubleHeight">Whether the rule prints at double height.</param>
public sealed record SeparatorBlock(char Char, int Count, bool DoubleHeight) : TicketBlock;
