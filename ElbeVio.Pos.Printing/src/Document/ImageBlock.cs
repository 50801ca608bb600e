using ElbeVio.Pos.Printing.EscPos;
using ElbeVio.Pos.Printing.Rendering;

namespace ElbeVio.Pos.Printing.Document;

/// <summary>Imagen monocroma alineada, lista para imprimir.</summary>
public sealed record ImageBlock(TicketImage Image, TextAlign Align) : TicketBlock;
