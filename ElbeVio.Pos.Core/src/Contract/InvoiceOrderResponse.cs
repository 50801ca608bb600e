namespace ElbeVio.Pos.Core.Contract;

/// <summary>Respuesta de OrderCommand con factura emitida: el ticket (budget del mostrador)
/// creado en Procesado más la factura más el flag de duplicado. Las respuestas sin factura
/// (abrir mesa, uncommitted, consulta de estado) se muestran como OrderTicket pelado.</summary>
public sealed record InvoiceOrderResponse
{
    /// <summary>La factura emitida por el cobro.</summary>
    public required IssuedInvoice Invoice { get; init; }
    /// <summary>El ticket (budget) creado en Procesado.</summary>
    public required OrderTicket Ticket { get; init; }
    /// <summary>Flag de duplicado de la respuesta.</summary>
    public bool Duplicate { get; init; }
    /// <summary>Reloj del servidor en el momento de la respuesta (UTC). El cliente lo usa para
    /// estampar su reloj local sin mezclar su zona horaria con el número AEAT.</summary>
    public required System.DateTimeOffset ServerTime { get; init; }
    /// <summary>Id del cliente vinculado por OrderOptions.CustomerId (null si no hay cliente).</summary>
    public string? CustomerId { get; init; }
}
