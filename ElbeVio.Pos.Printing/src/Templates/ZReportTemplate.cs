/*
 * Writes the shift report into an EscPosBuilder in a single pass: the closing Z, or the X count
 * while the shift is still open. The order is issuer header, title, session data, payment totals,
 * cash movements, expected against counted cash, optional drawer count, tax table, notes,
 * signature space and cut. Totals come from the ZReport. The print context supplies the preview
 * and copy flags, times, user ids and counted cash, and the catalog resolves terminal and user
 * names. Alignment and bold are builder state, so each block switches them back off after use.
 */
using System.Globalization;
using ElbeVio.Pos.Core.Cash;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Printing.EscPos;
namespace ElbeVio.Pos.Printing.Templates;

/// <summary>
/// Informe de cierre de turno: cabecera, ventas, cobros por medio, impuestos, movimientos
/// de efectivo, cuadre y línea de firma.
/// </summary>
// La cabecera del emisor y el desglose de impuestos salen de CommonBlocks.
public static class ZReportTemplate
{
    public static void Render(EscPosBuilder b, ZReport z, CatalogResponse catalog, ZReportPrintContext context, TicketLayoutOptions layout)
    {
        ArgumentNullException.ThrowIfNull(b);
        ArgumentNullException.ThrowIfNull(z);
        ArgumentNullException.ThrowIfNull(catalog);
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(layout);

        CommonBlocks.IssuerHeader(b, catalog.Restaurant);

        // Alignment is set to left before the separator and to centre after it, so the titles are
        // centred. The builder is returned to left alignment before the detail rows.
        b.Align(TextAlign.Left).Separator('=').Align(TextAlign.Center);
        b.Bold(true).Wrapped(context.IsPreview ? "ARQUEO DE CAJA (X)" : "CIERRE DE CAJA (Z)");
        if (context.IsPreview)
            b.Bold(false).Wrapped("Provisional: el turno sigue abierto");
        if (context.Copy)
            b.Bold(true).Line("*** COPIA ***");
        b.Bold(false).Align(TextAlign.Left).Separator('-');

        b.LeftRight("Terminal: " + catalog.Terminal.Name, "");
        if (!string.IsNullOrWhiteSpace(context.CashSessionId))
            b.LeftRight("Turno: " + ShortId(context.CashSessionId!), "");
        if (context.OpenedAt is { } openedAt)
            b.LeftRight("Apertura: " + PrintFormat.DateTimeShort(openedAt) + WithUser(catalog, context.OpenedByUserId), "");
        if (context.ClosedAt is { } closedAt)
            b.LeftRight((context.IsPreview ? "Arqueo: " : "Cierre: ") + PrintFormat.DateTimeShort(closedAt) + WithUser(catalog, context.ClosedByUserId), "");
        if (z.FirstInvoiceNumber is not null)
        {
            b.LeftRight("Primera factura: " + z.FirstInvoiceNumber, "");
            b.LeftRight("Última factura: " + z.LastInvoiceNumber, "");
        }

        b.Separator('-');

        Money(b, "Fondo inicial", z.OpeningCashCents);

        b.Bold(true).Line("Cobros por forma de pago").Bold(false);
        // The payment methods are indented by 2 under their heading. Money omits a row whose
        // amount is null.
        Money(b, "Efectivo", z.CashCents, 2);
        Money(b, "Tarjeta", z.CardCents, 2);
        Money(b, "Otros", z.OtherCents, 2);
        b.Bold(true);
        Money(b, "Total cobrado (neto)", z.TotalSalesCents);
        b.Bold(false);

        Count(b, "Tickets", z.SalesCount);
        // The refund row appears when either the count or the amount is non-zero, with missing
        // values read as zero. A count of 2 prints the label "Abonos (2)".
        if ((z.RefundCount ?? 0) > 0 || (z.RefundsCents ?? 0) != 0)
            Money(b, "Abonos (" + (z.RefundCount ?? 0).ToString(CultureInfo.InvariantCulture) + ")", z.RefundsCents ?? 0);
        // Discounts and cash outflows are printed negated, so a stored 300 shows as -300.
        if ((z.DiscountsCents ?? 0) != 0)
            Money(b, "Descuentos", -(z.DiscountsCents ?? 0));
        if ((z.TipsCents ?? 0) != 0)
            Money(b, "Propinas", z.TipsCents);

        b.Separator('-');
        // Movement rows always print because null is coalesced to 0, unlike the optional totals.
        Money(b, "Entradas de caja", z.MovementsInCents ?? 0);
        Money(b, "Salidas de caja", -(z.MovementsOutCents ?? 0));
        b.Bold(true);
        Money(b, "Efectivo esperado", z.ExpectedCashCents);
        b.Bold(false);

        if (context.CountedCents is { } counted)
        {
            Money(b, "Efectivo contado", counted);
            if (z.ExpectedCashCents is { } expected)
            {
                // The discrepancy is counted minus expected. With 10250 counted and 10000 expected
                // it is 250, labelled "Descuadre (sobra)". A value of -250 is labelled "(falta)",
                // and zero uses the plain label.
                var discrepancy = counted - expected;
                b.Bold(true).LeftRight(
                    discrepancy == 0 ? "Descuadre" : discrepancy > 0 ? "Descuadre (sobra)" : "Descuadre (falta)",
                    PrintFormat.SignedEuros(discrepancy));
                b.Bold(false);
            }
        }

        if (context.ClosingCount is { IsEmpty: false } count)
        {
            b.Separator('-');
            b.Bold(true).Line("Recuento del cajón").Bold(false);
            foreach (var line in count.Lines)
            {
                // Values of 500 cents or more pass true as the second CashDenomination argument:
                // 500 takes the true case and 200 the false one.
                var label = new CashDenomination(line.ValueCents, line.ValueCents >= 500).Label;
                b.LeftRight(label + " x " + line.Count.ToString(CultureInfo.InvariantCulture), PrintFormat.Euros(line.SubtotalCents), 2);
            }

            b.Bold(true);
            Money(b, "Total contado", count.TotalCents);
            b.Bold(false);
        }

        if (z.TaxBreakdown is { Count: > 0 } taxBreakdown)
        {
            b.Separator('-');
            CommonBlocks.TaxTable(b, taxBreakdown);
        }

        if (!string.IsNullOrWhiteSpace(context.Notes))
        {
            b.Separator('-');
            b.Bold(true).Line("Notas del cierre").Bold(false);
            // The notes are trimmed, split on '\n', and each line is trimmed again, which also
            // removes a trailing '\r' from CRLF text.
            foreach (var noteLine in context.Notes!.Trim().Split('\n'))
                b.Wrapped(noteLine.Trim());
        }

        b.Separator('-').Feed(2);
        b.Line("Firma:").Feed(2);

        // Cutting is the last command, with the feed count taken from the layout options.
        b.Cut(layout.FeedLinesBeforeCut, CutMode.PartialWithFeed);
    }

    /// <summary>
    /// Because a null amount prints nothing, optional totals disappear instead of showing zero.
    /// Callers add ?? 0 where a row must always appear.
    /// </summary>
    private static void Money(EscPosBuilder b, string label, long? cents, int indent = 0)
    {
        if (cents is { } value)
            b.LeftRight(label, PrintFormat.Euros(value), indent);
    }

    private static void Count(EscPosBuilder b, string label, int? count)
    {
        if (count is { } value)
            b.LeftRight(label, value.ToString(CultureInfo.InvariantCulture));
    }

    private static string WithUser(CatalogResponse catalog, string? userId)
    {
        var name = CommonBlocks.UserName(catalog, userId);
        // When no name resolves, an empty string is returned, so the time prints with no
        // parenthesized user.
        return name is null ? "" : " (" + name + ")";
    }

    private static string ShortId(string id) => id.Length <= 8 ? id : id[..8];
}
