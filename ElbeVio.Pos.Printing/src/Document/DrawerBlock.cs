using ElbeVio.Pos.Printing.EscPos;
using ElbeVio.Pos.Printing.Rendering;

namespace ElbeVio.Pos.Printing.Document;

/// <summary>Apertura del cajón de dinero conectado a la impresora.</summary>
public sealed record DrawerBlock(DrawerPin Pin, byte OnTime, byte OffTime) : TicketBlock;
