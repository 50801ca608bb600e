using ElbeVio.Pos.Printing.Rendering;

namespace ElbeVio.Pos.Printing.Document;

/// <summary>A prebuilt image, already scaled and dithered to the paper width.</summary>
public sealed record ImageOp(TicketImage Image) : TicketOp;
