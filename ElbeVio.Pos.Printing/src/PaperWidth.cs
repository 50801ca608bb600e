namespace ElbeVio.Pos.Printing;

/// <summary>Ancho del papel de la impresora en milímetros.</summary>
public enum PaperWidth
{
	/// <summary>
	/// The value equals the paper width in millimetres.
	/// </summary>
	Mm80 = 80,
	Mm58 = 58
}
