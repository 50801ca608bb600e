using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Core.Sales;

/// <summary>
/// Borradores de abonos totales y parciales de una venta, e id determinista de las líneas abonadas.
/// </summary>
public static class RefundDrafts
{
    /// <summary>
    /// Borrador del abono TOTAL de <paramref name="original"/>: todas las líneas con sus cantidades,
    /// precios, modificadores, descuentos y notas (importes en valor absoluto), más la propina y los
    /// pagos del original. Apunta a la venta padre vía OriginalSaleId y rectifica su factura.
    /// </summary>
    public static SaleDraft FullRefundOf(Sale original, string tpvUserId, string cashSessionId = null, string? reason = null)
    {
        ArgumentNullException.ThrowIfNull(original);
        // Only plain sales can be refunded. Passing a refund throws before any draft is built.
        if (original.Kind != SaleKind.Sale)
            throw new PosException("REFUND_OF_REFUND", "Un abono no se puede volver a abonar.");

        // Amounts are taken as absolute values so the draft always carries positive figures
        // whatever sign the original stored.
        return new SaleDraft
        {
            Kind = SaleKind.Refund,
            OriginalSaleId = original.SaleId,
            TpvUserId = tpvUserId,
            CashSessionId = cashSessionId,
            OrderType = original.OrderType,
            TableId = original.TableId,
            Lines = original.Lines.Select(l => new SaleLineDraft
            {
                ProductId = l.ProductId,
                Name = l.Name,
                Quantity = Math.Abs(l.Quantity),
                UnitPriceCents = l.UnitPriceCents,
                Modifiers = l.Modifiers.Select(m => new SaleModifierDraft(m.ModifierId, m.Name, m.PriceCents)).ToList(),
                TaxRate = l.TaxRate,
                DiscountCents = Math.Abs(l.DiscountCents),
                Notes = l.Notes,
            }).ToList(),
            DiscountCents = Math.Abs(original.DiscountCents),
            TipCents = Math.Abs(original.TipCents),
            Payments = original.Payments.Select(p =>
                new SalePaymentDraft(p.Method, Math.Abs(p.AmountCents))).ToList(),
            Recipient = original.Invoice.Recipient,
            Rectifies = new InvoiceRectifies
            {
                Number = original.Invoice.Number,
                IssuedAt = original.Invoice.IssuedAt,
                Reason = string.IsNullOrWhiteSpace(reason) ? null : reason.Trim(),
            },
            Customer = original.Customer,
        };
    }

    /// <summary>
    /// Id del artículo abonado, estable y único por abono: deriva el id del abono y el de la línea
    /// original en un UUID determinista (SHA-256 → formato 8-4-4-4-12; no es un UUIDv4).
    /// </summary>
    public static string RefundLineId(string refundSaleId, string originalLineId)
    {
        ArgumentNullException.ThrowIfNull(refundSaleId);
        ArgumentNullException.ThrowIfNull(originalLineId);
        var bytes = System.Security.Cryptography.SHA256.HashData(
            System.Text.Encoding.UTF8.GetBytes("refund-line:" + refundSaleId + ":" + originalLineId)).AsSpan(0, 16).ToArray();
        // Set the version nibble to 5 so the value reads as a name-based UUID; the top 4 bits of
        // byte 6 are replaced and its low 4 bits are kept from the hash.
        bytes[6] = (byte)((bytes[6] & 0x0f) | 0x50);
        // Set the variant bits to 10xx (RFC 4122 variant). Both overrides keep the other 122 bits
        // from the hash, so the same refund and line always give the same id.
        bytes[8] = (byte)((bytes[8] & 0x3f) | 0x80);
        // bigEndian keeps the byte order of the array in the printed text, so byte 0 becomes the
        // first two hex digits of the "D" form.
        return new Guid(bytes, bigEndian: true).ToString("D");
    }

    /// <summary>
    /// Borrador del abono PARCIAL de <paramref name="original"/>: solo las líneas pedidas
    /// (<paramref name="lines"/>; repetir un id suma), comprobadas contra lo pendiente de abonar según
    /// <paramref name="options"/>.<see cref="PartialRefundOptions.PreviousRefunds"/>. Los descuentos de
    /// línea y de venta se prorratean y se les resta lo ya abonado, sin pasar de lo pendiente. La propina
    /// solo se incluye si se pide o si se abonan todas las líneas pendientes. El pago va al método
    /// forzado, a los pagos del original si es el primer abono y lo cubre entero, o al método
    /// mayoritario. Cada línea lleva LineId de <see cref="RefundLineId"/>.
    /// </summary>
    public static SaleDraft PartialRefundOf(
        Sale original, IReadOnlyList<RefundLineRequest> lines, string tpvUserId,
        PartialRefundOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(original);
        ArgumentNullException.ThrowIfNull(lines);
        options ??= new PartialRefundOptions();
        if (original.Kind != SaleKind.Sale)
            throw new PosException("REFUND_OF_REFUND", "Un abono no se puede volver a abonar.");

        var requested = new Dictionary<string, int>(StringComparer.Ordinal);
        foreach (var (lineId, quantity) in lines)
        {
            if (quantity <= 0)
                throw new PosException("REFUND_INVALID_QUANTITY", "Las unidades a abonar tienen que ser mayores que 0.");
            if (!original.Lines.Any(l => string.Equals(l.LineId, lineId, StringComparison.Ordinal)))
                throw new PosException("REFUND_UNKNOWN_LINE", "La línea no está en la venta original.");
            // checked makes the total throw on int overflow when the same id is requested many
            // times, instead of wrapping to a negative value.
            requested[lineId] = checked(requested.GetValueOrDefault(lineId) + quantity);
        }
        // Unreachable when lines is non-empty, because every entry adds a key. This only catches
        // an empty request.
        if (requested.Count == 0)
            throw new PosException("REFUND_EMPTY", "Elige al menos una línea para abonar.");

        var ledger = RefundLedger.Of(original, options.PreviousRefunds);
        foreach (var (lineId, quantity) in requested)
        {
            // The check runs on summed quantities, so repeated ids cannot each pass on their own
            // and together exceed what is left.
            var remaining = ledger.RemainingQuantity(lineId);
            if (quantity > remaining)
            {
                var name = original.Lines.First(l => l.LineId == lineId).Name;
                throw new PosException("REFUND_EXCEEDS_SOLD", remaining switch
                {
                    1 => $"De «{name}» solo queda 1 por abonar.",
                    0 => $"«{name}» ya está abonada entera.",
                    _ => $"De «{name}» solo quedan {remaining} por abonar.",
                });
            }
        }

        // The id has to be fixed before the lines are built, because every line id is derived from
        // it.
        var refundId = options.SaleId ?? PosIds.New();
        var refundLines = new List<SaleLineDraft>();
        var refundedLinesTotal = 0L;
        foreach (var line in original.Lines)
        {
            if (!requested.TryGetValue(line.LineId, out var quantity)) continue;
            var done = ledger.Line(line.LineId);
            var sold = done.SoldQuantity;
            // Modifier prices are per unit, so they are added to the unit price before multiplying
            // by the quantity.
            var unitSale = line.UnitPriceCents + line.Modifiers.Sum(m => m.PriceCents);
            var preGross = unitSale * quantity;
            var originalDiscount = Math.Abs(line.DiscountCents);
            var accumulated = done.RefundedQuantity + quantity;
            // Reparto proporcional del descuento de línea según las unidades abonadas en total, menos lo
            // ya abonado, acotado a lo pendiente de abonar y al importe de la línea.
            var share = accumulated >= sold ? originalDiscount : JsMath.RoundToLong((double)originalDiscount * accumulated / sold);
            // Only the part not yet refunded is applied. It is kept at or above 0 and never
            // exceeds what is still pending or the gross of these units, so a refund line never
            // goes negative.
            var discount = Math.Clamp(share - done.RefundedDiscountCents,
                0L, Math.Max(0L, Math.Min(originalDiscount - done.RefundedDiscountCents, preGross)));
            refundedLinesTotal += preGross - discount;

            refundLines.Add(new SaleLineDraft
            {
                LineId = RefundLineId(refundId, line.LineId),
                ProductId = line.ProductId,
                Name = line.Name,
                Quantity = quantity,
                UnitPriceCents = line.UnitPriceCents,
                Modifiers = line.Modifiers.Select(m => new SaleModifierDraft(m.ModifierId, m.Name, m.PriceCents)).ToList(),
                TaxRate = line.TaxRate,
                DiscountCents = discount,
                Notes = line.Notes,
            });
        }

        // Holds only when this request uses up every pending unit of every line. Lines that were
        // already fully refunded match because 0 equals the default of 0.
        var allLines = original.Lines.All(l => ledger.RemainingQuantity(l.LineId) == requested.GetValueOrDefault(l.LineId));
        var originalNetDiscount = Math.Abs(original.DiscountCents);
        var originalLines = original.Lines.Sum(l => Math.Abs(l.TotalCents));
        var settledLines = ledger.RefundedLinesTotalCents + refundedLinesTotal;
        // The sale discount is spread by the line totals settled so far (earlier refunds plus this
        // one), not by this refund alone. Any rounding is absorbed by later refunds, and the last
        // one takes the exact remainder.
        var discountShare = allLines || originalLines == 0
            ? originalNetDiscount
            : JsMath.RoundToLong((double)originalNetDiscount * Math.Min(settledLines, originalLines) / originalLines);
        // Capped by refundedLinesTotal so totalAbs cannot be negative before the tip is added.
        var discountCents = Math.Clamp(discountShare - ledger.RefundedDiscountCents,
            0L, Math.Max(0L, Math.Min(originalNetDiscount - ledger.RefundedDiscountCents, refundedLinesTotal)));
        var includeTip = options.IncludeTip ?? allLines;
        // The tip is reduced by what earlier refunds already returned and never goes below 0.
        var tipCents = includeTip ? Math.Max(0L, Math.Abs(original.TipCents) - ledger.RefundedTipCents) : 0L;
        var totalAbs = refundedLinesTotal - discountCents + tipCents;
        IReadOnlyList<SalePaymentDraft> payments;
        // A refund with a total of zero carries no payments at all, even if a method was forced.
        if (totalAbs == 0)
            payments = Array.Empty<SalePaymentDraft>();
        else if (options.Method is { } forcedMethod)
            payments = [new SalePaymentDraft(forcedMethod, totalAbs)];
        else if (allLines && !ledger.HasRefunds && totalAbs == Math.Abs(original.TotalCents) && original.Payments.Count > 0)
            payments = original.Payments.Select(p => new SalePaymentDraft(p.Method, Math.Abs(p.AmountCents))).ToList();
        else
            payments = [new SalePaymentDraft(MainMethod(original), totalAbs)];

        return new SaleDraft
        {
            Kind = SaleKind.Refund,
            SaleId = refundId,
            OriginalSaleId = original.SaleId,
            TpvUserId = tpvUserId,
            CashSessionId = options.CashSessionId,
            OrderType = original.OrderType,
            TableId = original.TableId,
            Lines = refundLines,
            DiscountCents = discountCents,
            TipCents = tipCents,
            Payments = payments,
            Recipient = original.Invoice.Recipient,
            Rectifies = new InvoiceRectifies
            {
                Number = original.Invoice.Number,
                IssuedAt = original.Invoice.IssuedAt,
                Reason = string.IsNullOrWhiteSpace(options.Reason) ? null : options.Reason.Trim(),
            },
            Customer = original.Customer,
        };
    }

    /// <summary>Método de pago mayoritario (mayor |importe|; en empate el primero); Efectivo por defecto.</summary>
    public static PaymentMethod MainMethod(Sale sale)
    {
        ArgumentNullException.ThrowIfNull(sale);
        return sale.Payments.Count == 0
            ? PaymentMethod.Cash
            : sale.Payments.OrderByDescending(p => Math.Abs(p.AmountCents)).First().Method;
    }
}

/// <summary>Línea pedida a abonar: id de la línea original y unidades (tiene que ser mayor que 0).</summary>
public sealed record RefundLineRequest(string LineId, int Quantity);

/// <summary>
/// Parámetros opcionales del abono parcial.
/// </summary>
public sealed record PartialRefundOptions
{
    /// <summary>Abonos ya aplicados a la venta: histórico de cantidades, descuentos y propina ya abonados.</summary>
    public IReadOnlyList<Sale> PreviousRefunds { get; init; } = [];

    /// <summary>Método de pago para todo el importe (si no, los pagos del original o el método mayoritario).</summary>
    public PaymentMethod? Method { get; init; }

    /// <summary>Incluir la propina pendiente (por defecto: solo si se abonan todas las líneas pendientes).</summary>
    public bool? IncludeTip { get; init; }

    /// <summary>Motivo de la rectificativa (<c>Rectifies.Reason</c>); se omite si está vacío.</summary>
    public string? Reason { get; init; }

    /// <summary>Caja del abono.</summary>
    public string? CashSessionId { get; init; }

    /// <summary>Id del abono; si es nulo se genera uno nuevo.</summary>
    public string? SaleId { get; init; }
}

/// <summary>
/// Una línea de la venta original con lo que ya se le ha abonado antes: <see cref="RefundedQuantity"/>
/// y <see cref="RefundedDiscountCents"/> sumados a lo de <b>todos</b> los abonos anteriores, para que
/// un abono solo aplique la diferencia.
/// </summary>
public sealed record RefundedLine(string LineId, int SoldQuantity, int RefundedQuantity, long RefundedDiscountCents)
{
    /// <summary>Unidades aún por abonar (vendidas menos abonadas, nunca negativo).</summary>
    public int RemainingQuantity => Math.Max(0, SoldQuantity - RefundedQuantity);
}
