namespace ElbeVio.Pos.Printing.EscPos;

/// <summary>Valores por defecto del paso a ESC/POS compartidos por los renderizadores.</summary>
public static class EscPosService
{
    /// <summary>
    /// Ancho del ráster en puntos por defecto. 0 deja que siga las columnas del papel
    /// (<see cref="Rendering.TicketImageRenderer.WidthFor"/>: 48 columnas = 576 puntos, 32 = 384).
    /// </summary>
    public const int DefaultDotsPerLine = 0;
}
