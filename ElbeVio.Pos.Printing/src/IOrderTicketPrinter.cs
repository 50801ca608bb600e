/*
 * Declares one asynchronous operation that prints an order ticket against a catalog, with a copy
 * flag and optional cancellation.
 */
using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Printing;

/// <summary>Ticket de comanda para cocina.</summary>
public interface IOrderTicketPrinter
{
	Task<PrintResult> PrintOrderTicketAsync(OrderTicket ticket, CatalogResponse catalog, bool copy, CancellationToken ct = default);
}
