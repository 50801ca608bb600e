namespace ElbeVio.Pos.Printing;

public enum PrintMode
{
	/// <summary>Texto nativo ESC/POS.</summary>
	EscPosText,

	/// <summary>Imagen enviada como ESC/POS.</summary>
	EscPosImage,

	/// <summary>Impresión a través del controlador de Windows.</summary>
	WindowsDriver
}
