namespace ElbeVio.Pos.Printing.EscPos;

/// <summary>
/// Definición de columna para <see cref="EscPosBuilder.Row"/>: ancho fijo y cómo se parten los textos largos.
/// </summary>
/// <param name="Width">
/// Ancho de la columna en caracteres. El texto se parte dentro de él con sangría, así que no se desalinea
/// el resto de la fila.
/// </param>
/// <param name="Align">
/// Alineación dentro de la columna. Con el ancho fijo pasa a ser relevante cuando cabe en la línea:
/// sin ella el total quedaría pegado a la columna izquierda.
/// </param>
public readonly record struct TableColumn(int Width, TextAlign Align);
