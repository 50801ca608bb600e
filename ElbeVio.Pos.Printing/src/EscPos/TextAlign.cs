/*
 * Alignment options that image and QR blocks apply to their content.
 */
namespace ElbeVio.Pos.Printing.EscPos;

public enum TextAlign
{
	Left,
	Center,
	Right
}
