using ElbeVio.Pos.Printing.Rendering;

namespace ElbeVio.Pos.Printing.EscPos;

/// <summary>Nivel de corrección de errores del QR.</summary>
public enum QrErrorCorrection : byte
{
	/// <summary>
	/// Values are the ASCII digits '0' to '3', sent as bytes in the QR command.
	/// </summary>
	L = (byte)'0',
	M = (byte)'1',
	Q = (byte)'2',
	H = (byte)'3'
}
