using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Data.Sales;

/// <summary>
/// PV1-29: convierte un ticket ya impreso en factura completa añadiendo los
/// datos fiscales del destinatario, sin tocar el ticket original.
/// </summary>
public interface ITicketInvoicer
{
    /// <summary>
    /// Invoicing a ticket leaves the original intact; customerId is optional.
    /// </summary>
    Task<TicketInvoiceResult> InvoiceTicketAsync(
        string ticketSaleId,
        InvoiceRecipient recipient,
        string tpvUserId,
        string? customerId = null,
        CancellationToken cancellationToken = default);
}
