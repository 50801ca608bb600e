namespace ElbeVio.Pos.Core.Contract;

/// <summary>Factura del ticket para el listado del historial: el dato fiscal mínimo (número
/// + tipo + fecha), sin el desglose regulatorio de IssuedInvoice. Los campos opcionales
/// (dispositivo, sustitución) pueden salir null; el reimpreso los lee de IssuedInvoice
/// completo.</summary>
public sealed record HistoryOrderInvoice
{
    /// <summary>Número correlativo AEAT: "YYYY-NNNNNNNNNN-BBBB-PP" (P23).</summary>
    public required string Number { get; init; }
    /// <summary>Tipo AEAT: "F1" completa con destinatario o "F2" simplificada.</summary>
    public required string AeatType { get; init; }
    /// <summary>Momento de emisión, en UTC.</summary>
    public required System.DateTimeOffset IssuedAt { get; init; }
    /// <summary>Dispositivo origen de la factura.</summary>
    public string? TerminalId { get; init; }
    /// <summary>Número de la factura que la ha sustituido (sustitutiva / supresión).</summary>
    public string? SubstitutedBy { get; init; }
}
