using System;
using System.Collections.Generic;
using System.Linq;
using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Core.Sales;

/// <summary>
/// Ledger de reembolsos DERIVADO: calcula qué queda por reembolsar de una venta leyendo sus rectificativas ya
/// persistidas. El original nunca se muta.
/// <para>
/// Por línea: la clave natural es <see cref="SaleLine.LineId"/>; las rectificativas antiguas (sin clave) se casan
/// por firma del producto congelado, repartiendo el descuento en proporción a la cantidad (truncando) y dejando el
/// remanente en el último candidato.
/// </para>
/// </summary>
public sealed class RefundLedger
{
    private readonly Dictionary<string, RefundedLine> _lines;

    private RefundLedger(
        Sale original,
        Dictionary<string, RefundedLine> lines,
        IReadOnlyList<Sale> refunds,
        long linesTotal,
        long discount,
        long tip,
        long total)
    {
        Original = original;
        _lines = lines;
        Refunds = refunds;
        RefundedLinesTotalCents = linesTotal;
        RefundedDiscountCents = discount;
        RefundedTipCents = tip;
        RefundedTotalCents = total;
    }

    /// <summary>La venta original, tal cual se consultó.</summary>
    public Sale Original { get; }

    /// <summary>Rectificativas que la enmiendan.</summary>
    public IReadOnlyList<Sale> Refunds { get; }

    /// <summary>Si ya se ha emitido alguna rectificativa.</summary>
    public bool HasRefunds => Refunds.Count > 0;

    /// <summary>Líneas reembolsadas, en MAGNITUD positiva.</summary>
    public long RefundedLinesTotalCents { get; }

    /// <summary>Descuento aplicado a reembolsos (magnitud positiva).</summary>
    public long RefundedDiscountCents { get; }

    /// <summary>Propinas reembolsadas (magnitud positiva).</summary>
    public long RefundedTipCents { get; }

    /// <summary>Total reembolsado (magnitud positiva).</summary>
    public long RefundedTotalCents { get; }

    public IReadOnlyCollection<RefundedLine> Lines => _lines.Values;

    /// <summary>Estado de una línea; si no pertenece a la venta, excepción de validación.</summary>
    public RefundedLine Line(string lineId)
    {
        // This throws instead of returning null; RemainingQuantity is the lenient variant that
        // reports 0 for unknown lines.
        if (!_lines.TryGetValue(lineId, out RefundedLine? line))
        {
            throw new PosException("REFUND_UNKNOWN_LINE", "La línea no está en la venta original.");
        }

        return line;
    }

    /// <summary>Cantidad aún reembolsable de una línea; 0 si no pertenece a la venta o está agotada.</summary>
    public int RemainingQuantity(string lineId)
        => _lines.TryGetValue(lineId, out RefundedLine? line) ? line.RemainingQuantity : 0;

    /// <summary>Si todas las líneas están reembolsadas al completo.</summary>
    public bool IsFullyRefunded => _lines.Values.All(l => l.RemainingQuantity == 0);

    /// <summary>Reembolso parcial: ya hay empezado pero no completado.</summary>
    public bool IsPartiallyRefunded => HasRefunds && !IsFullyRefunded;

    /// <summary>
    /// ¿Esta venta ENMIENDA esa otra? Vínculo explícito (<c>OriginalSaleId</c>) o, para los documentos antiguos sin
    /// él, por la factura enmendada de su ticket rectificador.
    /// </summary>
    public static bool IsRefundOf(Sale refund, Sale original)
    {
        ArgumentNullException.ThrowIfNull(refund);
        ArgumentNullException.ThrowIfNull(original);

        if (refund.Kind != SaleKind.Refund)
        {
            return false;
        }

        // Either link is enough. The number comparison covers older refunds that have no
        // OriginalSaleId. A null invoice number never matches, so a refund with no Rectifies is
        // not tied to an original that has no number.
        return string.Equals(refund.OriginalSaleId, original.SaleId, StringComparison.Ordinal)
               || (original.Invoice.Number is not null
                   && string.Equals(refund.Invoice.Rectifies?.Number, original.Invoice.Number, StringComparison.Ordinal));
    }

    /// <summary>
    /// Construye el ledger a partir de la venta original y de las ventas dadas; filtra las que no la rectifican y
    /// deduplica por id.
    /// </summary>
    public static RefundLedger Of(Sale original, IEnumerable<Sale> refunds)
    {
        ArgumentNullException.ThrowIfNull(original);

        // Refunds are deduplicated by SaleId, so the same rectifying sale passed twice counts
        // once. A null sequence is treated as empty, which leaves every line with its full
        // quantity remaining.
        List<Sale> rectifying = (refunds ?? Array.Empty<Sale>())
            .Where(r => IsRefundOf(r, original))
            .GroupBy(r => r.SaleId, StringComparer.Ordinal)
            .Select(g => g.First())
            .ToList();

        // Every original line starts at zero, so the indexers below never miss a key for an
        // original LineId. Duplicate LineIds in the original would throw here.
        Dictionary<string, int> qty = original.Lines.ToDictionary(l => l.LineId, _ => 0, StringComparer.Ordinal);
        Dictionary<string, long> disc = original.Lines.ToDictionary(l => l.LineId, _ => 0L, StringComparer.Ordinal);
        long linesTotal = 0, discount = 0, tip = 0, total = 0;

        foreach (Sale refund in rectifying)
        {
            // Refund documents carry negative amounts, and the ledger stores positive magnitudes;
            // Math.Abs makes a refund counted either way add up the same.
            linesTotal += refund.Lines.Sum(l => Math.Abs(l.TotalCents));
            discount += Math.Abs(refund.DiscountCents);
            tip += Math.Abs(refund.TipCents);
            total += Math.Abs(refund.TotalCents);

            // Rectificativas nuevas: cada línea lleva una clave derivada del LineId de la original. Las que no casan
            // (rectificativas antiguas, sin clave) se casan por firma de producto.
            Dictionary<string, string> explicitKeys = original.Lines.ToDictionary(
                l => RefundDrafts.RefundLineId(refund.SaleId, l.LineId), l => l.LineId, StringComparer.Ordinal);

            foreach (SaleLine line in refund.Lines)
            {
                // Unmatched quantity carried into the signature matching; whatever is left after
                // every candidate is full is dropped and never counted.
                int remaining = Math.Abs(line.Quantity);
                long remainingDiscount = Math.Abs(line.DiscountCents);
                if (explicitKeys.TryGetValue(line.LineId, out string? originalLineId))
                {
                    qty[originalLineId] += remaining;
                    disc[originalLineId] += remainingDiscount;
                    continue;
                }

                string signature = Signature(line);
                // Candidates are taken in original line order, so earlier identical lines fill up
                // before later ones.
                foreach (SaleLine candidate in original.Lines.Where(l => Signature(l) == signature))
                {
                    if (remaining == 0)
                    {
                        break;
                    }

                    // Capacity counts what earlier refunds and explicit keys already claimed. A
                    // candidate that is exhausted or over-refunded is skipped.
                    int capacity = Math.Abs(candidate.Quantity) - qty[candidate.LineId];
                    if (capacity <= 0)
                    {
                        continue;
                    }

                    int take = Math.Min(capacity, remaining);
                    // The discount is split in proportion to quantity with integer truncation, and
                    // the last take gets the remainder so no cent is lost. For example, 100 cents
                    // over 3 units split 1 and 2 gives 33, then 67.
                    long discountPart = remaining == take
                        ? remainingDiscount
                        : remainingDiscount * take / remaining;
                    qty[candidate.LineId] += take;
                    disc[candidate.LineId] += discountPart;
                    remainingDiscount -= discountPart;
                    remaining -= take;
                }
            }
        }

        // Original quantities are stored as magnitudes, so a line is compared against a positive
        // quantity whatever the sign of the sale.
        Dictionary<string, RefundedLine> lines = original.Lines.ToDictionary(
            l => l.LineId,
            l => new RefundedLine(l.LineId, Math.Abs(l.Quantity), qty[l.LineId], disc[l.LineId]),
            StringComparer.Ordinal);

        return new RefundLedger(original, lines, rectifying, linesTotal, discount, tip, total);
    }

    /// <summary>Firma de una línea para casarla con la venta original (sin clave de línea explícita).</summary>
    private static string Signature(SaleLine l) =>
        string.Join(
            '\u001F',
            l.ProductId ?? string.Empty,
            JsMath.Trim(l.Name),
            l.UnitPriceCents.ToString(System.Globalization.CultureInfo.InvariantCulture),
            l.TaxRate.ToString("R", System.Globalization.CultureInfo.InvariantCulture),
            string.Join(
                '\u001E',
                l.Modifiers.Select(m => $"{m.ModifierId}|{JsMath.Trim(m.Name)}|{m.PriceCents.ToString(System.Globalization.CultureInfo.InvariantCulture)}")));
}
