/*
 * Renders an informative pre-bill, explicitly not an invoice, onto the caller's EscPosBuilder and
 * finishes with a paper cut. It prints the header, an enlarged title with the print time, table,
 * guests and customer, the item rows, an optional subtotal breakdown, the total, paid and pending
 * amounts, a per-guest share, VAT information and a legend. The catalog is optional and only
 * supplies the terminal name. Item rows use the same three-column layout as the order ticket.
 */
using System.Globalization;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Printing.EscPos;

namespace ElbeVio.Pos.Printing.Templates;

/// <summary>
/// Cuenta informativa (spec §13.6): mesa / comensales, cliente si existe, resumen de líneas,
/// subtotal · descuento · propina · TOTAL · por comensal (si aplica), bloque informativo de IVA
/// y la leyenda obligatoria "Documento informativo. No válido como factura…".
/// </summary>
public static class PreBillTemplate
{
    public const string Title = "CUENTA — NO ES FACTURA";

    /// <summary>
    /// Printed whenever the bill's own legend is null or blank.
    /// </summary>
    public const string DefaultLegend =
        "Documento informativo. No válido como factura. La factura simplificada se entrega al pagar.";

    private const int QtyWidth = 3;

    public static void Render(EscPosBuilder b, PreBill bill, CatalogResponse? catalog, TicketLayoutOptions layout)
    {
        ArgumentNullException.ThrowIfNull(b);
        ArgumentNullException.ThrowIfNull(bill);
        ArgumentNullException.ThrowIfNull(layout);

        CommonBlocks.IssuerHeader(b, bill.Restaurant.Name, bill.Restaurant.LegalName, bill.Restaurant.Cif, bill.Restaurant.Address);

        b.Align(TextAlign.Left).Separator('=').Align(TextAlign.Center);
        // Size(false, true) enlarges height only; NormalSize and Bold(false) restore plain text
        // before the date line.
        b.Bold(true).Size(false, true).Wrapped(Title, 0).NormalSize().Bold(false);
        b.Line(PrintFormat.DateTime(bill.PrintedAt));

        b.Align(TextAlign.Left).Separator('-');
        if (!string.IsNullOrWhiteSpace(bill.TableName))
        {
            // With a table, the table name is bold on the left and the guest count on the right;
            // without a table, the guest count is printed alone on the right.
            b.Bold(true).LeftRight("Mesa " + bill.TableName, bill.Guests is { } g ? Guests(g) : string.Empty, 0).Bold(false);
        }
        else if (bill.Guests is { } guests)
        {
            b.LeftRight(string.Empty, Guests(guests), 0);
        }

        if (!string.IsNullOrWhiteSpace(bill.CustomerName))
        {
            b.Wrapped("Cliente: " + bill.CustomerName, 0);
        }

        b.Line("Cuenta nº " + bill.OrderNumber.ToString(CultureInfo.InvariantCulture));
        if (!string.IsNullOrWhiteSpace(bill.TpvUserName))
        {
            b.LeftRight("Atendido por: " + bill.TpvUserName, string.Empty, 0);
        }

        if (catalog is not null)
        {
            b.LeftRight("Terminal: " + catalog.Terminal.Name, string.Empty, 0);
        }

        // Líneas — resumen completo (los modificadores también se listan).
        b.Separator('-');
        ItemRow(b, "Ud", "Descripción", "Importe");
        b.Separator('-');
        foreach (var line in bill.Lines)
        {
            ItemRow(b, line.Quantity.ToString(CultureInfo.InvariantCulture), line.Name, PrintFormat.Amount(line.TotalCents));
            foreach (var modifier in line.Modifiers)
            {
                var suffix = modifier.PriceCents != 0 ? $" (+{PrintFormat.Amount(modifier.PriceCents)})" : string.Empty;
                b.LeftRight("+ " + modifier.Name + suffix, string.Empty, 5);
            }

            // Only positive quantities above 1 get the breakdown, and it shows the bare unit price
            // without modifier prices.
            if (line.Quantity > 1)
            {
                b.LeftRight($"{line.Quantity.ToString(CultureInfo.InvariantCulture)} x {PrintFormat.Amount(line.UnitPriceCents)}", string.Empty, 5);
            }
        }

        // Totales.
        b.Separator('-');
        // The subtotal block appears only when some adjustment is non-zero; otherwise TOTAL stands
        // alone.
        if (bill.DiscountCents != 0 || bill.TipCents != 0 || bill.DeliveryFeeCents != 0)
        {
            b.LeftRight("Subtotal", PrintFormat.Amount(bill.SubtotalCents), 0);
            if (bill.DiscountCents != 0)
            {
                // The discount is negated as stored, so 500 prints "-5,00".
                b.LeftRight("Descuento", PrintFormat.Amount(-bill.DiscountCents), 0);
            }

            if (bill.DeliveryFeeCents != 0)
            {
                b.LeftRight("Gastos de envío", PrintFormat.Amount(bill.DeliveryFeeCents), 0);
            }

            if (bill.TipCents != 0)
            {
                b.LeftRight("Propina", PrintFormat.Amount(bill.TipCents), 0);
            }
        }

        CommonBlocks.BigTotal(b, "TOTAL", bill.TotalCents);

        if (bill.PaidCents > 0)
        {
            b.LeftRight("Pagado a cuenta", PrintFormat.Amount(-bill.PaidCents), 0);
            // Pending is total minus paid, floored at zero: total 4000 and paid 2500 print "15,00
            // €", while paid 5000 prints "0,00 €".
            b.Bold(true).LeftRight("PENDIENTE", PrintFormat.Euros(Math.Max(0, bill.TotalCents - bill.PaidCents)), 0).Bold(false);
        }

        // Both a per-guest amount and more than one guest are required; the amount is taken from
        // the bill, not computed here.
        if (bill.PerGuestCents is { } perGuest && bill.Guests is > 1)
        {
            b.LeftRight("Por comensal (" + bill.Guests!.Value.ToString(CultureInfo.InvariantCulture) + ")", PrintFormat.Euros(perGuest), 0);
        }

        // Bloque informativo de IVA incluido (nunca como factura).
        if (bill.TaxBreakdown.Count > 0)
        {
            b.Separator('-');
            b.Line("IVA incluido (informativo):");
            CommonBlocks.TaxTable(b, bill.TaxBreakdown);
        }

        // Leyenda obligatoria.
        b.Separator('-').Align(TextAlign.Center);
        b.Bold(true).Wrapped(string.IsNullOrWhiteSpace(bill.Legend) ? DefaultLegend : bill.Legend, 0).Bold(false);

        b.Align(TextAlign.Left)
            .Cut(layout.FeedLinesBeforeCut, CutMode.PartialWithFeed);
    }

    /// <summary>
    /// 1 prints "1 comensal"; any other count, zero included, uses the plural.
    /// </summary>
    private static string Guests(int guests) => guests == 1
        ? "1 comensal"
        : guests.ToString(CultureInfo.InvariantCulture) + " comensales";

    /// <summary>Fila de 3 columnas (Ud / Descripción / Importe) con envolvido por palabras.</summary>
    private static void ItemRow(EscPosBuilder b, string qty, string name, string amount)
    {
        var qtyPart = Cp858.Printable(qty).PadLeft(QtyWidth) + " ";
        var amountPart = Cp858.Printable(amount);
        // Same width rule as the order ticket: the quantity prefix, amount and one space are
        // subtracted from the columns, with a floor of 4.
        var nameWidth = Math.Max(4, b.Columns - qtyPart.Length - amountPart.Length - 1);

        var wrapped = TextLayout.Wrap(Cp858.Printable(name), nameWidth);
        if (wrapped.Count == 0)
        {
            wrapped = [string.Empty];
        }

        b.Line(qtyPart + wrapped[0].PadRight(nameWidth) + " " + amountPart);
        for (var i = 1; i < wrapped.Count; i++)
        {
            // Wrapped name continuations are indented past the quantity prefix and carry no
            // amount.
            b.Line(new string(' ', qtyPart.Length) + wrapped[i]);
        }
    }
}
