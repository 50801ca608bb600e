using ElbeVio.Pos.Printing.EscPos;
using ElbeVio.Pos.Printing.Rendering;

namespace ElbeVio.Pos.Printing.Document;

/// <summary>Corte de papel.</summary>
public sealed record CutBlock(CutMode Mode) : TicketBlock;
