using ElbeVio.Pos.Printing.EscPos;
using ElbeVio.Pos.Printing.Rendering;

namespace ElbeVio.Pos.Printing.Document;

/// <summary>Alimentación de líneas en blanco.</summary>
public sealed record FeedBlock(int Lines) : TicketBlock;
