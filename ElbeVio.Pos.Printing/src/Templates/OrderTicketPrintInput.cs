using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Printing.Templates;

/// <summary>Entrada del ticket de un pedido del servidor.</summary>
/// <param name="Ticket">El ticket tal como lo devuelve el servidor.</param>
/// <param name="Copy">Imprime el documento como copia.</param>
/// <param name="PrintQr">Imprime el QR tributario de la factura, si lo trae.</param>
/// <param name="TerminalName">Nombre de la caja que imprime.</param>
public sealed record OrderTicketPrintInput(
    OrderTicket Ticket,
    bool Copy = false,
    bool PrintQr = true,
    string? TerminalName = null);
