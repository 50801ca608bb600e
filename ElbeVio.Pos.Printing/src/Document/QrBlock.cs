using ElbeVio.Pos.Printing.EscPos;
using ElbeVio.Pos.Printing.Rendering;

namespace ElbeVio.Pos.Printing.Document;

/// <summary>Código de barras 2D (QR) de tamaño y corrección configurables.</summary>
public sealed record QrBlock(
	string Data,
	int ModuleSize,
	QrErrorCorrection ErrorCorrection,
	TextAlign Align) : TicketBlock;
