using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Core.Sales;

/// <summary>
/// Reglas del canje simplificado por factura completa: el motivo del canje y la
/// clonación de los datos comerciales del ticket. Todo puro: el servicio de
/// ventas se lo pasa a <see cref="Sales.SaleService.CreateAsync"/>.
/// </summary>
public static class InvoiceDrafts
{
    /// <summary>
    /// Valora si un ticket puede convertirse en factura completa. Lanza un
    /// <see cref="PosException"/> con código estable si no.
    /// </summary>
    public static void EnsureCanSubstitute(Sale ticket)
    {
        ArgumentNullException.ThrowIfNull(ticket);

        // The order of the checks decides which error code comes back when several apply: refund
        // first, then invoice type, then amount.
        if (ticket.Kind != SaleKind.Sale)
            throw new PosException("TICKET_IS_REFUND", "Un abono no se puede facturar.");
        if (ticket.Invoice.Type != InvoiceType.F2)
            throw new PosException("TICKET_NOT_SIMPLIFIED",
                $"{ticket.Invoice.Number} ya es una factura completa: no se puede volver a facturar.");
        if (ticket.TotalCents <= 0)
            throw new PosException("TICKET_ZERO", "Un ticket sin importe no se factura.");
    }

    /// <summary>
    /// Borrador F1 que clona los datos comerciales de un ticket simplificado:
    /// mismas líneas, extras, descuentos, propina, orden, mesa, cliente y forma
    /// de pago. NO envía a cocina: el documento origen ya se sirvió.
    /// </summary>
    public static SaleDraft CompleteInvoiceFor(
        Sale ticket,
        InvoiceRecipient recipient,
        string? tpvUserId,
        string? cashSessionId = null,
        string? customerId = null)
    {
        // Validation runs first, so a draft is never built from a refund, a full invoice or a zero
        // ticket.
        EnsureCanSubstitute(ticket);
        ArgumentNullException.ThrowIfNull(recipient);

        return new SaleDraft
        {
            Kind = SaleKind.Sale,
            TpvUserId = tpvUserId,
            CashSessionId = cashSessionId,
            OrderType = ticket.OrderType,
            TableId = ticket.TableId,
            Lines = [.. ticket.Lines.Select(l => new SaleLineDraft
            {
                ProductId = l.ProductId, Name = l.Name, Quantity = Math.Abs(l.Quantity), UnitPriceCents = l.UnitPriceCents,
                Modifiers = [.. l.Modifiers.Select(m => new SaleModifierDraft(
                    m.ModifierId, m.Name, m.PriceCents))],
                TaxRate = l.TaxRate, DiscountCents = Math.Abs(l.DiscountCents), Notes = l.Notes,
            })],
            DiscountCents = Math.Abs(ticket.DiscountCents),
            TipCents = Math.Abs(ticket.TipCents),
            Payments = [.. ticket.Payments.Select(p => new SalePaymentDraft(
                p.Method, Math.Abs(p.AmountCents)))],
            InvoiceType = InvoiceType.F1,
            Recipient = recipient,
            SendToKitchen = false,
            Customer = ticket.Customer is null
                ? null
                : ticket.Customer with { CustomerId = customerId ?? ticket.Customer.CustomerId },
        };
    }

    /// <summary>
    /// Motivo del canje: nombre y NIF del destinatario de la factura completa.
    /// </summary>
    public static string SubstitutionReason(InvoiceRecipient recipient)
    {
        ArgumentNullException.ThrowIfNull(recipient);
        // Name and NIF are inserted exactly as given, with no trimming or null handling.
        return $"Canje por factura completa a nombre de {recipient.Name} ({recipient.Nif})";
    }
}
