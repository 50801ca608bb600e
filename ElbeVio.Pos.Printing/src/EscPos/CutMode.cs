namespace ElbeVio.Pos.Printing.EscPos;

/// <summary>Tipo de corte del cutter de la impresora.</summary>
public enum CutMode
{
	/// <summary>Corte parcial con avance previo.</summary>
	PartialWithFeed,

	/// <summary>Corte parcial sin avance.</summary>
	Partial,

	/// <summary>Corte total.</summary>
	Full
}
