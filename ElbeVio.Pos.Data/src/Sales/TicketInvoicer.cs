using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Sales;
using ElbeVio.Pos.Data.Cash;
using ElbeVio.Pos.Data.Storage;
using Dapper;
using Microsoft.Data.Sqlite;

namespace ElbeVio.Pos.Data.Sales;

/// <summary>What the substitution left behind: the refund (abono) and the invoice it made way for, both already in the queue.</summary>
public sealed record TicketInvoiceResult(IssuedSale Refund, IssuedSale Invoice);

/// <summary>
/// Ticket → invoice: the same FULL refund the ticket backend applies for it (<c>RefundDrafts.FullRefundOf</c>, backup fidelity), then
/// the invoice itself (<c>InvoiceDrafts.CompleteInvoiceFor</c>) — invoice identity of its own, the exact applied breakdown, methods
/// as-is, the payments reissued today — and the link <c>ticket → abono → factura</c> in <c>ticket_invoices</c>. Both go through the
/// ordinary issuance engine (<see cref="SaleIssuer"/>: atomic, numbered, signed, queued under the gate) inside ONE transaction, so the
/// ledger never sees the ticket half-replaced: the substitute existing is what keeps the ticket's money un-counted.
/// </summary>
public sealed class TicketInvoicer : ITicketInvoicer
{
    private readonly IPosDatabase _database;
    private readonly TimeProvider _clock;
    private readonly SaleIssuer _issuer;

    public TicketInvoicer(IPosDatabase database, TimeProvider clock)
    {
        _database = database;
        _clock = clock;
        _issuer = new SaleIssuer(_database, _clock);
    }

    /// <summary>
    /// Turns an issued ticket into an invoice: a full refund plus a new invoice, committed together
    /// or not at all, so the ticket is never left half replaced.
    /// </summary>
    public async Task<TicketInvoiceResult> InvoiceTicketAsync(string ticketSaleId, InvoiceRecipient recipient, string tpvUserId,
        string? customerId = null, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(ticketSaleId);
        ArgumentNullException.ThrowIfNull(recipient);
        ArgumentException.ThrowIfNullOrWhiteSpace(tpvUserId);

        // The issuer's shared gate is taken before the transaction opens, so numbering and
        // queueing cannot interleave with another issuance on this database.
        var gate = SaleIssuer.GateFor(_database);
        await gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            await using var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
            await using var tx = connection.BeginTransaction();

            // A missing ticket fails here, before any draft is built or anything is written.
            var ticketJson = await connection.QuerySingleOrDefaultAsync<string>(new CommandDefinition(
                "SELECT payload_json FROM sales WHERE sale_id = @ticketSaleId", new { ticketSaleId }, tx, cancellationToken: cancellationToken)).ConfigureAwait(false)
                ?? throw new PosException("TICKET_NOT_FOUND", "No se encuentra el ticket en este TPV.");
            var ticket = PosJson.Deserialize<Sale>(ticketJson);
            InvoiceDrafts.EnsureCanSubstitute(ticket);               // a ticket, intact, nothing asked for

            // This check and the refund check both run inside the transaction under the gate, so
            // two concurrent requests cannot both pass them and invoice the same ticket twice.
            var invoicedAs = await connection.QuerySingleOrDefaultAsync<string?>(new CommandDefinition(
                """
                SELECT f.invoice_number FROM ticket_invoices ti JOIN sales f ON f.sale_id = ti.invoice_sale_id
                WHERE ti.ticket_sale_id = @ticketSaleId
                """, new { ticketSaleId }, tx, cancellationToken: cancellationToken)).ConfigureAwait(false);
            if (invoicedAs is not null) throw new PosException("TICKET_ALREADY_INVOICED", $"El ticket {ticket.Invoice.Number} ya se facturó en {invoicedAs}.");
            // A ticket that already has any refund is rejected, even one issued outside this path,
            // because the full refund below would refund its money a second time.
            var refundedAs = await connection.QuerySingleOrDefaultAsync<string?>(new CommandDefinition(
                "SELECT invoice_number FROM sales WHERE original_sale_id = @ticketSaleId AND kind = 'REFUND' LIMIT 1", new { ticketSaleId }, tx, cancellationToken: cancellationToken)).ConfigureAwait(false);
            if (refundedAs is not null) throw new PosException("TICKET_ALREADY_REFUNDED", $"El ticket {ticket.Invoice.Number} ya está abonado ({refundedAs}): no se puede facturar.");

            // Both drafts get fresh ids here, so they never reuse an id the draft builders may
            // have copied from the ticket.
            var refundDraft = RefundDrafts.FullRefundOf(ticket, tpvUserId, reason: InvoiceDrafts.SubstitutionReason(recipient)) with { SaleId = PosIds.New() };
            var invoiceDraft = InvoiceDrafts.CompleteInvoiceFor(ticket, recipient, tpvUserId, customerId: customerId) with { SaleId = PosIds.New() };
            // The refund is issued before the invoice, so it takes its number first and the money
            // leaves the ledger before the invoice brings it back.
            var refund = await _issuer.IssueInTransactionAsync(connection, tx, refundDraft, cancellationToken).ConfigureAwait(false);
            var invoice = await _issuer.IssueInTransactionAsync(connection, tx, invoiceDraft, cancellationToken).ConfigureAwait(false);

            // This row links ticket, refund and invoice, and the duplicate check above reads it.
            await connection.ExecuteAsync(new CommandDefinition(
                """
                INSERT INTO ticket_invoices (ticket_sale_id, refund_sale_id, invoice_sale_id, tpv_user_id, created_at)
                VALUES (@ticketSaleId, @refundId, @invoiceId, @tpvUserId, @now)
                """,
                new { ticketSaleId, refundId = refund.Sale.SaleId, invoiceId = invoice.Sale.SaleId, tpvUserId, now = PosTime.ToIso(PosTime.LocalNow(_clock)) },
                tx, cancellationToken: cancellationToken)).ConfigureAwait(false);
            await EventLog.WriteAsync(connection, tx, _clock, EventLevel.Info, "TICKET_INVOICED",
                $"{ticket.Invoice.Number} canjeado por {invoice.Sale.Invoice.Number} (abono {refund.Sale.Invoice.Number})", cancellationToken: cancellationToken).ConfigureAwait(false);
            // If anything above throws, nothing is committed: no refund, no invoice, no link and
            // no log entry remain.
            await tx.CommitAsync(cancellationToken).ConfigureAwait(false);
            return new TicketInvoiceResult(refund, invoice);
        }
        finally
        {
            // The gate is released even on failure, or every later issuance would wait forever.
            gate.Release();
        }
    }
}
