/*
 * Renders a customer order ticket onto the caller's EscPosBuilder in one fixed top-to-bottom pass.
 * The order is issuer header, title and number, dates, optional tax QR, order data, item rows,
 * totals, VAT table and payments, then a closing message and a paper cut. Render only appends
 * commands, so the caller owns the builder and its output. Bold and alignment are switched on and
 * off around each block, and each block relies on the state the previous one left behind.
 */
using System.Globalization;
using System.Linq;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Printing.EscPos;

namespace ElbeVio.Pos.Printing.Templates;

/// <summary>
/// Ticket comanda / factura simplificada / rectificativa / informativo (spec §13.5).
/// </summary>
public static class OrderTicketTemplate
{
    /// <summary>
    /// Width of the quantity column; ItemRow left-pads quantities to it, and a longer quantity
    /// widens only that row's prefix and narrows its name column.
    /// </summary>
    private const int QtyWidth = 3;

    /// <summary>Título del ticket por tipo de documento fiscal (spec §13.5.1). null = sin factura.</summary>
    public static string Title(OrderTicketInvoice? invoice) => invoice?.AeatType switch
    {
        "F1" or "F3" => "FACTURA",
        "R1" or "R2" or "R3" or "R4" or "R5" => "FACTURA RECTIFICATIVA",
        null => "TICKET (SIN FACTURA)",
        _ => "FACTURA SIMPLIFICADA",
    };

    public static void Render(EscPosBuilder b, OrderTicketPrintInput input, TicketLayoutOptions layout)
    {
        ArgumentNullException.ThrowIfNull(b);
        ArgumentNullException.ThrowIfNull(input);
        ArgumentNullException.ThrowIfNull(layout);

        var t = input.Ticket;
        var invoice = t.Invoice;

        CommonBlocks.IssuerHeader(b, t.Restaurant.Name, t.Restaurant.LegalName, t.Restaurant.Cif, t.Restaurant.Address);

        // The separator is drawn left-aligned, then centre alignment holds for title, number, copy
        // mark, dates and QR until the order-data block switches back to left.
        b.Align(TextAlign.Left).Separator('=').Align(TextAlign.Center);
        // Bold stays on for the document number line as well and is only turned off below.
        b.Bold(true).Wrapped(Title(invoice), 0);
        if (invoice is not null)
        {
            b.Line("Nº " + invoice.Number);
        }

        b.Bold(false);

        if (input.Copy)
        {
            b.Bold(true).Line("*** COPIA ***").Bold(false);
        }

        // With an invoice the issue date is printed, otherwise the order's creation time, as
        // dd/MM/yyyy HH:mm:ss.
        b.Line(PrintFormat.DateTime(invoice?.IssueDate ?? t.Order.CreatedAt));

        if (invoice?.OperationDate is { } operationDate)
        {
            b.Wrapped("Fecha de la operación: " + PrintFormat.Date(operationDate), 0);
        }

        // QR tributario + leyenda VERI*FACTU (solo si hay URL).
        if (input.PrintQr && !string.IsNullOrWhiteSpace(invoice?.QrUrl))
        {
            // The null-forgiving operators hold because the guard already proved that invoice and
            // QrUrl are non-blank.
            b.Feed(1).Line("QR tributario:")
                .Qr(invoice!.QrUrl!, layout.QrModuleSize, QrErrorCorrection.M);
            if (invoice.ShowVerifactuLegend)
            {
                b.Bold(true).Line("VERI*FACTU").Bold(false);
            }

            b.Feed(1);
        }

        // Datos de la comanda.
        b.Align(TextAlign.Left).Separator('-');
        if (!string.IsNullOrWhiteSpace(input.TerminalName))
        {
            // An empty right side makes LeftRight act as a plain left line.
            b.LeftRight("Terminal: " + input.TerminalName, string.Empty, 0);
        }

        if (!string.IsNullOrWhiteSpace(t.Order.TpvUserName))
        {
            b.LeftRight("Atendido por: " + t.Order.TpvUserName, string.Empty, 0);
        }

        if (!string.IsNullOrWhiteSpace(t.Order.TableName))
        {
            b.LeftRight("Mesa: " + t.Order.TableName, string.Empty, 0);
        }

        b.Line("Pedido nº " + t.Order.OrderNumber.ToString(CultureInfo.InvariantCulture));

        if (invoice?.Substitutes is { Count: > 0 } substitutes)
        {
            b.Separator('-');
            // One substitute "A" gives "Sustituye al ticket A."; two give "Sustituye a los tickets
            // A, B.".
            b.Wrapped((substitutes.Count == 1 ? "Sustituye al ticket " : "Sustituye a los tickets ")
                + string.Join(", ", substitutes) + ".", 0);
        }

        if (invoice?.Recipient is { } recipient)
        {
            b.Separator('-').Bold(true).Line("Cliente:").Bold(false);
            b.Wrapped(recipient.Name, 0);
            if (!string.IsNullOrWhiteSpace(recipient.Nif))
            {
                b.Wrapped("NIF: " + recipient.Nif, 0);
            }

            if (!string.IsNullOrWhiteSpace(recipient.Address))
            {
                b.Wrapped(recipient.Address, 0);
            }
        }

        // Líneas.
        b.Separator('-');
        ItemRow(b, "Ud", "Descripción", "Importe");
        b.Separator('-');
        foreach (var line in t.Lines)
        {
            // The quantity is printed as stored, so a negative quantity keeps its minus sign.
            ItemRow(b, line.Quantity.ToString(CultureInfo.InvariantCulture), line.Name, PrintFormat.Amount(line.TotalCents));
            foreach (var modifier in line.Modifiers)
            {
                // Zero-priced modifiers get no suffix; 150 cents gives " (+1,50)".
                var suffix = modifier.PriceCents != 0 ? $" (+{PrintFormat.Amount(modifier.PriceCents)})" : string.Empty;
                b.LeftRight("+ " + modifier.Name + suffix, string.Empty, 5);
            }

            // Math.Abs lets negative lines still get the breakdown; unit 250 plus modifiers 50 and
            // 100 with quantity -3 prints "3 x 4,00".
            if (Math.Abs(line.Quantity) > 1)
            {
                var each = line.UnitPriceCents + line.Modifiers.Sum(m => m.PriceCents);
                b.LeftRight($"{Math.Abs(line.Quantity).ToString(CultureInfo.InvariantCulture)} x {PrintFormat.Amount(each)}", string.Empty, 5);
            }
        }

        // Totales.
        b.Separator('-');
        if (t.DiscountCents != 0)
        {
            // The subtotal is the sum of the line totals, not a stored value.
            b.LeftRight("Subtotal", PrintFormat.Amount(t.Lines.Sum(l => l.TotalCents)), 0);
            // The discount is always shown negative whatever its stored sign: 500 or -500 both
            // print "-5,00".
            b.LeftRight("Descuento", PrintFormat.Amount(-Math.Abs(t.DiscountCents)), 0);
        }

        // The total is printed as stored and is not checked against lines or discount.
        CommonBlocks.BigTotal(b, "TOTAL", t.TotalCents);

        if (t.TaxBreakdown.Count > 0)
        {
            b.Separator('-');
            CommonBlocks.TaxTable(b, t.TaxBreakdown);
        }

        if (t.Payments.Count > 0)
        {
            b.Separator('-');
            foreach (var payment in t.Payments)
            {
                b.LeftRight(PaymentLabel(payment.Method), PrintFormat.Amount(payment.AmountCents), 0);
            }
        }

        b.Separator('-').Align(TextAlign.Center);
        // Without an invoice the footer warns that the document is not valid as fiscal proof.
        b.Wrapped(invoice is null
            ? "Documento sin factura: no es válido como justificante fiscal."
            : "¡Gracias por su visita!", 0);
        if (input.Copy)
        {
            b.Bold(true).Line("*** COPIA ***").Bold(false);
        }

        // Alignment is reset to left before the cut so the next job does not inherit centring.
        b.Align(TextAlign.Left)
            .Cut(layout.FeedLinesBeforeCut, CutMode.PartialWithFeed);
    }

    /// <summary>
    /// Matching is case-insensitive, so "cash" and "Cash" both give "Efectivo"; any unknown method
    /// prints "Otro".
    /// </summary>
    private static string PaymentLabel(string method) => method.ToUpperInvariant() switch
    {
        "CASH" => "Efectivo",
        "CARD" => "Tarjeta",
        "ONLINE" => "Pago online",
        _ => "Otro",
    };

    /// <summary>
    /// Fila de 3 columnas (Ud / Descripción / Importe): cantidad alineada a la derecha por el
    /// padding de su columna y descripciones largas partidas en palabra.
    /// </summary>
    private static void ItemRow(EscPosBuilder b, string qty, string name, string amount)
    {
        var qtyPart = Cp858.Printable(qty).PadLeft(QtyWidth) + " ";
        var amountPart = Cp858.Printable(amount);
        // With 48 columns, quantity "2" ("  2 ", 4 chars) and amount "12,50" (5), the name gets
        // 48-4-5-1 = 38 columns; the floor of 4 keeps the wrap width positive on narrow paper.
        var nameWidth = Math.Max(4, b.Columns - qtyPart.Length - amountPart.Length - 1);

        var wrapped = TextLayout.Wrap(Cp858.Printable(name), nameWidth);
        if (wrapped.Count == 0)
        {
            // An empty name still prints one row so the quantity and amount appear.
            wrapped = [string.Empty];
        }

        b.Line(qtyPart + wrapped[0].PadRight(nameWidth) + " " + amountPart);
        for (var i = 1; i < wrapped.Count; i++)
        {
            // Continuation lines are indented under the name column and carry no amount.
            b.Line(new string(' ', qtyPart.Length) + wrapped[i]);
        }
    }
}
