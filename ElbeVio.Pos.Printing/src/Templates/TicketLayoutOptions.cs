namespace ElbeVio.Pos.Printing.Templates;

/// <summary>
/// Opciones de maquetación que las plantillas usan además de los datos del ticket:
/// papel, tamaño del QR, entorno del QR tributario y avance antes del corte.
/// </summary>
public sealed record TicketLayoutOptions
{
    /// <summary>Ancho de papel.</summary>
    public PaperWidth Paper { get; init; } = PaperWidth.Mm80;

    /// <summary>Tamaño de módulo del QR.</summary>
    public int QrModuleSize { get; init; } = 5;

    /// <summary>
    /// The QR defaults to the production environment; previews or tests that should point elsewhere
    /// must set this explicitly.
    /// </summary>
    public VerifactuQrEnvironment QrEnvironment { get; init; } = VerifactuQrEnvironment.Production;

    /// <summary>Avance antes del corte: la hoja ha de salir de la guillotina.</summary>
    public int FeedLinesBeforeCut { get; init; } = 4;
}
