using System.Globalization;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Printing.EscPos;

namespace ElbeVio.Pos.Printing.Templates;

/// <summary>
/// The paper that goes to the customer: one already built <see cref="Sale"/>, numbered and
/// signed, rendered to ESC/POS through the builder. Fiscal recipients, rectified invoices,
/// substituted tickets, delivery data, the VAT breakdown and the payments with their change
/// all go on the same ticket.
/// </summary>
public static class SaleTicketTemplate
{
    /// <summary>
    /// This constant is never read here; ItemRow declares its own local qtyWidth of 3, so changing
    /// this one alone has no effect.
    /// </summary>
    private const int QtyWidth = 3;

    /// <summary>Imprime la venta: cabecera del emisor, título, número y fecha, líneas con modificadores, bases e IVA desglosado, cobros con cambio, pie y QR Veri*Factu. <paramref name="input"/>.Copy añade la marca de copia.</summary>
    public static void Render(EscPosBuilder b, SaleTicketInput input, TicketLayoutOptions layout)
    {
        ArgumentNullException.ThrowIfNull(b);
        ArgumentNullException.ThrowIfNull(input);
        ArgumentNullException.ThrowIfNull(layout);
        var sale = input.Sale;
        var catalog = input.Catalog;
        var invoice = sale.Invoice;

        // El EMISOR sale del restaurante del catálogo.
        CommonBlocks.IssuerHeader(b, catalog.Restaurant);
        var header = catalog.Settings.Receipt.Header;
        if (!string.IsNullOrWhiteSpace(header)) b.Wrapped(header!);

        // Título del documento y su número.
        b.Align(TextAlign.Left).Separator();
        b.Align(TextAlign.Center).Bold().Wrapped(PrintFormat.DocumentTitle(invoice.Type)).Line("Nº " + invoice.Number).Bold(false);
        if (input.Copy) b.Bold().Line("*** COPIA ***").Bold(false);
        b.Line(PrintFormat.DateTime(invoice.IssuedAt));

        // The QR is printed only when the caller asks for it and Veri*Factu is active for this
        // restaurant at the invoice's issue date, so older invoices reprint without it.
        var qrUrl = input.PrintQr && VerifactuQr.IsActiveFor(catalog.Restaurant.Verifactu, invoice.IssuedAt)
            ? VerifactuQr.UrlFor(sale, catalog.Restaurant, layout.QrEnvironment)
            : null;
        if (qrUrl is not null)
            b.Feed().Line("QR tributario:").Qr(qrUrl, layout.QrModuleSize).Bold().Line("VERI*FACTU").Bold(false).Feed();
        b.Align(TextAlign.Left).Separator('-');

        // Línea de trabajo: la caja, quién cobra/sirve, mesa o modo de servicio y pedido.
        b.LeftRight("Terminal: " + catalog.Terminal.Name, string.Empty);
        var user = CommonBlocks.UserName(catalog, sale.TpvUserId);
        if (user is not null) b.LeftRight("Atendido por: " + user, string.Empty);

        switch (sale.OrderType)
        {
            case SaleOrderType.Table:
                // An unknown table id falls back to the raw id, and an empty or blank result
                // prints no table line at all.
                var tableName = catalog.Tables.FirstOrDefault(t => t.Id == sale.TableId)?.Name ?? sale.TableId;
                if (!string.IsNullOrWhiteSpace(tableName))
                    b.LeftRight("Mesa: " + tableName, string.Empty);
                break;
            case SaleOrderType.Takeaway:
                b.Line("Para llevar");
                break;
            case SaleOrderType.Delivery:
                b.Bold().Line("A domicilio").Bold(false);
                break;
        }
        if (input.OrderNumber is { } orderNumber)
            b.Line("Pedido nº " + orderNumber.ToString(CultureInfo.InvariantCulture));

        // Factura RECTIFICATIVA — la referencia a la factura que rectifica.
        if (invoice.Type is InvoiceType.R1 or InvoiceType.R5)
        {
            var rectifies = invoice.Rectifies;
            if (rectifies is not null)
            {
                b.Separator('-');
                // The rectified invoice is identified by its printed number, the one the customer
                // holds, not by its internal id.
                b.Wrapped("Factura rectificada: " + rectifies.Number);       // el número, no el Ulid
                b.Wrapped("Fecha de expedición: " + PrintFormat.Date(rectifies.IssuedAt));
                if (!string.IsNullOrWhiteSpace(rectifies.Reason))
                    b.Wrapped("Motivo: " + rectifies.Reason);
            }
        }

        // Ticket de SUSTITUCIÓN — sustituye a uno simplificado anterior anulado con su
        // abono. Solo en la simplificada.
        if (invoice.Type == InvoiceType.F2
            && !string.IsNullOrWhiteSpace(input.SubstitutesTicket))
        {
            b.Separator('-');
            b.Wrapped("En sustitución del ticket " + input.SubstitutesTicket
                      + " (anulado con su abono).");
        }

        // Con destinatario fiscal se imprime el bloque de cliente completo; si no, solo
        // el nombre libre del cliente si lo hay.
        var recipient = invoice.Recipient;
        // Because "is X or Y" binds tighter than "&&", this reads recipient not null AND type is
        // F1 (full invoice) or R1; other types fall through to the free customer name.
        if (recipient is not null && invoice.Type is InvoiceType.F1 or InvoiceType.R1)
        {
            b.Separator('-').Bold().Line("Cliente:").Bold(false);
            b.Wrapped(recipient.Name);
            b.Wrapped("NIF: " + recipient.Nif);
            if (!string.IsNullOrWhiteSpace(recipient.Address)) b.Wrapped(recipient.Address);
        }
        else if (!string.IsNullOrWhiteSpace(sale.Customer?.Name))
            b.Wrapped("Cliente: " + sale.Customer!.Name);

        // Entrega — a domicilio o para llevar.
        if (sale.Customer is { } delivery
            && sale.OrderType is SaleOrderType.Delivery or SaleOrderType.Takeaway)
        {
            if (!string.IsNullOrWhiteSpace(delivery.Phone)) b.Wrapped("Tel.: " + delivery.Phone);
            if (!string.IsNullOrWhiteSpace(delivery.Address)) b.Wrapped("Entrega: " + delivery.Address);
            if (!string.IsNullOrWhiteSpace(delivery.DeliveryNotes))
                b.Wrapped("Indicaciones: " + delivery.DeliveryNotes);
        }
        b.Separator('-');

        ItemRow(b, "Ud", "Descripción", "Importe");
        b.Separator('-');
        foreach (var line in sale.Lines) RenderLine(b, line);
        b.Separator('-');

        // El cliente paga el total. Base/IVA van debajo.
        var subtotal = sale.Lines.Sum(l => l.TotalCents);
        // The subtotal block appears only when a discount or tip changes the total; otherwise
        // TOTAL alone would repeat the same figure.
        if (sale.DiscountCents != 0 || sale.TipCents != 0)
        {
            b.LeftRight("Subtotal", PrintFormat.Amount(subtotal));
            if (sale.DiscountCents != 0) b.LeftRight("Descuento", PrintFormat.Amount(-sale.DiscountCents));
            if (sale.TipCents != 0) b.LeftRight("Propina", PrintFormat.Amount(sale.TipCents));
        }
        CommonBlocks.BigTotal(b, "TOTAL", sale.TotalCents);

        if (sale.TaxBreakdown.Count > 0)
        {
            b.Separator('-');
            CommonBlocks.TaxTable(b, sale.TaxBreakdown);

            // La propina no es base imponible — no mezclarla en el desglose.
            if (sale.TipCents != 0) b.Wrapped("La propina no forma parte de la base imponible.");
        }

        // Cobros y cambio.
        if (sale.Payments.Count > 0)
        {
            b.Separator('-');
            foreach (var payment in sale.Payments)
            {
                b.LeftRight(PrintFormat.PaymentMethod(payment.Method), PrintFormat.Amount(payment.AmountCents));
                // Tendered and change rows only appear for payments that record a tendered amount,
                // typically cash.
                if (payment.TenderedCents is { } tendered)
                {
                    b.LeftRight("Entregado", PrintFormat.Amount(tendered), 2);
                    // A stored change value wins; otherwise change is derived and clamped at zero,
                    // e.g. 5000 tendered on 2970 gives 2030, while 2000 tendered gives 0 rather
                    // than a negative.
                    b.LeftRight("Cambio", PrintFormat.Amount(payment.ChangeCents ?? Math.Max(0, tendered - payment.AmountCents)), 2);
                }
            }
        }

        // Pie centrado.
        b.Separator('-').Align(TextAlign.Center);
        var footer = catalog.Settings.Receipt.Footer;
        b.Wrapped(string.IsNullOrWhiteSpace(footer) ? "¡Gracias por su visita!" : footer!);
        // The copy mark is printed at the head and again at the foot so either half of a torn
        // ticket still shows it.
        if (input.Copy) b.Bold().Line("*** COPIA ***").Bold(false);

        b.Align(TextAlign.Left).Cut(layout.FeedLinesBeforeCut, CutMode.PartialWithFeed);
    }

    /// <summary>Línea de venta: cantidad, nombre, importe con sus modificadores y líneas de descuento o nota.</summary>
    // Modifiers always render; their price only when it is non-zero.
    private static void RenderLine(EscPosBuilder b, SaleLine line)
    {
        // The unit price includes every modifier, e.g. 1350 + 150 = 1500; the amount shown is that
        // unit times the quantity, not line.TotalCents, so line discounts appear only as their own
        // row.
        var unit = line.UnitPriceCents + line.Modifiers.Sum(m => m.PriceCents);
        var total = unit * line.Quantity;
        ItemRow(b, line.Quantity.ToString(CultureInfo.InvariantCulture), line.Name, PrintFormat.Amount(total));
        foreach (var modifier in line.Modifiers)
        {
            var entry = modifier.PriceCents != 0
                ? $"+ {modifier.Name} (+{PrintFormat.Amount(modifier.PriceCents)})"
                : "+ " + modifier.Name;
            b.LeftRight(entry, string.Empty, 5);
        }
        // The "n x price" hint uses the absolute quantity so negative (returned) lines print a
        // positive count.
        if (Math.Abs(line.Quantity) > 1)
            b.LeftRight(Math.Abs(line.Quantity).ToString(CultureInfo.InvariantCulture) + " x " + PrintFormat.Amount(unit), string.Empty, 5);
        if (line.DiscountCents != 0)
            b.LeftRight("Descuento", PrintFormat.Amount(-line.DiscountCents), 5);
        if (!string.IsNullOrWhiteSpace(line.Notes)) b.LeftRight("* " + line.Notes, string.Empty, 5);
    }

    /// <summary>Fila de artículo con qty a la izquierda en columna fija y total alineado a la derecha; el nombre parte por palabras y el importe va en su primera línea.</summary>
    // Qty in a fixed-width column on the left; the total right-aligned on the description's
    // first line. Name wraps by words, never splits mid-word.
    private static void ItemRow(EscPosBuilder b, string qty, string name, string amount)
    {
        var columns = b.Columns;
        const int qtyWidth = 3;
        var qtyCell = Cp858.Printable(qty).PadLeft(qtyWidth) + " ";
        var amountCell = Cp858.Printable(amount);
        // The name column never drops below 4 characters even when the amount is very wide, so the
        // row may overflow the paper rather than lose the name.
        var nameWidth = Math.Max(qtyWidth + 1, columns - qtyCell.Length - amountCell.Length - 1);
        var lines = TextLayout.Wrap(Cp858.Printable(name), nameWidth);
        // An empty or blank name still prints one row so the quantity and amount are not lost.
        if (lines.Count == 0) lines = [string.Empty];
        // Padding the first name line to full width is what pushes the amount to the right edge.
        b.Line(qtyCell + lines[0].PadRight(nameWidth) + " " + amountCell);
        for (var i = 1; i < lines.Count; i++)
            b.Line(new string(' ', qtyCell.Length) + lines[i]);
    }
}
