/*
 * Turns a sale draft into totals whose signs follow the sale kind. For each line, the unit price
 * plus its modifier prices is multiplied by the quantity and the line discount is subtracted. The
 * line totals are summed, the sale-level discount is subtracted and the tip is added. For refunds
 * every amount comes out negative. The tax breakdown gets each line total with its rate, plus the
 * sale discount as a positive amount.
 */
using System.Linq;
using ElbeVio.Pos.Core.Tax;

namespace ElbeVio.Pos.Core.Sales;

public sealed record SaleTotals(
    ElbeVio.Pos.Core.Contract.SaleKind Kind,
    IReadOnlyList<CalculatedLine> Lines,
    long LinesTotalCents,
    long DiscountCents,
    long TipCents,
    long TotalCents,
    TaxBreakdownResult Breakdown)
{
    public long TaxCents => Breakdown.Entries.Sum(e => e.TaxCents);

    /// <summary>
    /// The tip is left out of the recorded amount, so a total of 1200 with a tip of 200 records
    /// 1000.
    /// </summary>
    public long RecordAmountCents => TotalCents - TipCents;
}

public static class SaleCalculator
{
    public static int SignOf(ElbeVio.Pos.Core.Contract.SaleKind kind)
        => kind == ElbeVio.Pos.Core.Contract.SaleKind.Refund ? -1 : 1;

    public static SaleTotals Calculate(SaleDraft draft)
    {
        ArgumentNullException.ThrowIfNull(draft);
        var sign = SignOf(draft.Kind);

        var lines = new List<CalculatedLine>(draft.Lines.Count);
        long linesTotal = 0;
        foreach (var l in draft.Lines)
        {
            // The draft's own sign is dropped, so quantity 2 or -2 in a refund both become -2;
            // checked throws OverflowException if the value overflows.
            var qty = checked(Math.Abs(l.Quantity) * sign);
            var unit = l.UnitPriceCents + l.Modifiers.Sum(m => m.PriceCents);
            var gross = checked(unit * qty);
            var discount = Math.Abs(l.DiscountCents) * sign;
            var total = gross - discount;
            lines.Add(new CalculatedLine(l, qty, unit, gross, discount, total));
            linesTotal += total;
        }

        var discountCents = Math.Abs(draft.DiscountCents) * sign;
        var tipCents = Math.Abs(draft.TipCents) * sign;
        var saleTotal = linesTotal - discountCents + tipCents;

        var breakdown = TaxBreakdown.Compute(
            lines.Select(l => new TaxLineInput(l.TotalCents, l.Draft.TaxRate)),
            Math.Abs(discountCents));

        return new SaleTotals(draft.Kind, lines, linesTotal, discountCents, tipCents, saleTotal, breakdown);
    }
}
