namespace ElbeVio.Pos.Printing;

/// <summary>Entorno de la etiqueta VeriFactu.</summary>
public enum VerifactuQrEnvironment
{
	/// <summary>
	/// Chooses which environment the VeriFactu label targets.
	/// </summary>
	Production,
	Preproduction
}
