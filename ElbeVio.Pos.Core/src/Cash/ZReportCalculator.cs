using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Core.Cash;

/// <summary>Importes de una venta ya clasificada por <see cref="ZReportCalculator.Classify"/>: cobros en efectivo, tarjeta y otros medios, si es devolución (total del ticket negativo) y la suma de los descuentos de ticket y de línea.</summary>
public readonly record struct SaleAmounts(long CashCents, long CardCents, long OtherCents, bool IsRefund, long DiscountCents)
{
    /// <summary>Total de la venta (efectivo + tarjeta + otro medio) en céntimos.</summary>
    public long TotalCents => CashCents + CardCents + OtherCents;
}

/// <summary>Cálculo de los totales de caja del turno (informe de cierre) y de su división por medio de pago.</summary>
public static class ZReportCalculator
{
    /// <summary>Clasifica los cobros de un ticket por medio de pago y marca si es devolución.</summary>
    public static SaleAmounts Classify(Contract.Sale sale)
    {
        ArgumentNullException.ThrowIfNull(sale);

        long cash = 0L;
        long card = 0L;
        long other = 0L;
        foreach (Contract.SalePayment payment in sale.Payments)
        {
            switch (payment.Method)
            {
                case Contract.PaymentMethod.Cash: cash += payment.AmountCents; break;
                case Contract.PaymentMethod.Card: card += payment.AmountCents; break;
                // Every method other than cash and card, including values added later, falls into
                // "other", so the three columns always add up to the ticket total.
                default: other += payment.AmountCents; break; // Cualquier otro medio
            }
        }

        // A refund is detected from the ticket total, not from its payments. The discount adds
        // every line discount to the ticket discount.
        return new SaleAmounts(cash, card, other, sale.TotalCents < 0, sale.Lines.Sum(static l => l.DiscountCents) + sale.DiscountCents);
    }

    /// <summary>Calcula el informe de cierre a partir del importe inicial de caja, las ventas (ordenadas por su secuencia de cadena) y los movimientos de caja: totales por medio de pago, devoluciones, propinas, descuentos, desglose de impuestos por tipo y efectivo esperado (inicial + efectivo + entradas − salidas).</summary>
    public static Contract.ZReport Compute(long openingCents, IEnumerable<Contract.Sale> sales, IEnumerable<Contract.CashMovement> movements)
    {
        ArgumentNullException.ThrowIfNull(sales);
        ArgumentNullException.ThrowIfNull(movements);

        long cash = 0L;
        long card = 0L;
        long other = 0L;
        long refunds = 0L;
        long tips = 0L;
        long discounts = 0L;
        long movementsIn = 0L;
        long movementsOut = 0L;
        int count = 0;
        int refundCount = 0;
        // Keying on the tax rate value as a double merges only exactly equal rates. The sorted
        // dictionary lists the breakdown by ascending rate.
        SortedDictionary<double, (long Base, long Tax)> taxByRate = [];

        // Sorting by chain sequence makes the first and last elements the first and last invoices
        // of the shift.
        List<Contract.Sale> ordered = sales.OrderBy(static s => s.Verifactu.ChainSequence).ToList();
        foreach (Contract.Sale sale in ordered)
        {
            SaleAmounts s = Classify(sale);
            cash += s.CashCents;
            card += s.CardCents;
            other += s.OtherCents;
            if (s.IsRefund)
            {
                refundCount++;
                // Refunds keep their negative sign, and they are also included in the per-method
                // sums, so the total and the expected cash are net of refunds.
                refunds += s.TotalCents;
            }
            else
            {
                count++;
            }

            // Tips are summed on their own and are not added to any payment column or to the
            // expected cash.
            tips += sale.TipCents;
            discounts += s.DiscountCents;

            foreach (Contract.SaleTaxBreakdownEntry tax in sale.TaxBreakdown)
            {
                (long b, long t) = taxByRate.GetValueOrDefault(tax.TaxRate);
                taxByRate[tax.TaxRate] = (b + tax.BaseCents, t + tax.TaxCents);
            }
        }

        foreach (Contract.CashMovement m in movements)
        {
            if (m.Direction == Contract.CashMovementDirection.In)
            {
                movementsIn += m.AmountCents;
            }
            else
            {
                // Any direction other than In counts as cash out.
                movementsOut += m.AmountCents;
            }
        }

        return new Contract.ZReport
        {
            SalesCount = count,
            TotalSalesCents = cash + card + other,
            CashCents = cash,
            CardCents = card,
            OtherCents = other,
            RefundsCents = refunds,
            TipsCents = tips,
            MovementsInCents = movementsIn,
            MovementsOutCents = movementsOut,
            ExpectedCashCents = openingCents + cash + movementsIn - movementsOut,
            FirstInvoiceNumber = ordered.Count > 0 ? ordered[0].Invoice.Number : null,
            LastInvoiceNumber = ordered.Count > 0 ? ordered[^1].Invoice.Number : null,
            RefundCount = refundCount,
            OpeningCashCents = openingCents,
            DiscountsCents = discounts,
            TaxBreakdown = taxByRate.Select(static kv => new Contract.SaleTaxBreakdownEntry { TaxRate = kv.Key, BaseCents = kv.Value.Base, TaxCents = kv.Value.Tax }).ToList()
        };
    }
}
