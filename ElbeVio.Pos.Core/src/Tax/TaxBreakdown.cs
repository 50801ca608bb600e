using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Core.Tax;

/// <summary>
/// Totals are the sums of the entries, so a rate whose net gross is zero after the discount adds
/// nothing to them.
/// </summary>
public sealed record TaxBreakdownResult(
    IReadOnlyList<TaxBreakdownEntry> Entries,
    long GrossCents,
    long BaseCents,
    long TaxCents);

public static class TaxBreakdown
{
    public const double DefaultTaxRate = 10.0;

    /// <summary>
    /// Normaliza un tipo de impuesto al rango 0-100 con 2 decimales. Los tipos
    /// no numéricos, no finitos o fuera de rango caen al tipo por defecto.
    /// </summary>
    public static double ToTaxRate(double? value)
    {
        if (!value.HasValue || !double.IsFinite(value.Value) || value.Value is < 0 or > 100)
            return DefaultTaxRate;
        // Rounds to two decimals, e.g. 21.005 becomes 21.01 (subject to the binary value), so
        // near-equal rates share one dictionary key.
        return JsMath.Round(value.Value * 100) / 100;
    }

    /// <summary>
    /// Los descuentos se reparten proporcionalmente entre los distintos tipos y
    /// la base resultante se calcula como bruto / (1 + tipo / 100), de modo que
    /// cuota + base imponible siempre suman el importe de la línea.
    /// </summary>
    public static TaxBreakdownResult Compute(IEnumerable<TaxLineInput> lines, long discountCents = 0)
    {
        ArgumentNullException.ThrowIfNull(lines);

        var map = new Dictionary<double, long>();
        foreach (var line in lines)
        {
            var rate = ToTaxRate(line.TaxRate);
            map[rate] = map.GetValueOrDefault(rate) + line.GrossCents;
        }

        var rates = map.Keys.Order().ToList();
        long grossTotal = 0;
        foreach (var r in rates) grossTotal += map[r];

        // The discount is capped at the absolute gross total, and a negative discount becomes
        // zero, so a refund (negative total) can be discounted down to zero but not beyond.
        var discount = Math.Max(0L, Math.Min(discountCents, Math.Abs(grossTotal)));
        var shares = new Dictionary<double, long>();
        if (discount > 0 && grossTotal != 0)
        {
            long shared = 0;
            foreach (var r in rates)
            {
                // Floor of discount * rateGross / grossTotal; e.g. discount 100 over 700 and 300
                // gives 70 and 30, while 100 over 1 and 2 gives 33 and 66 with 1 left over.
                var share = (long)Math.Floor((double)discount * map[r] / grossTotal);
                shares[r] = share;
                shared += share;
            }
            var remainder = discount - shared;
            if (remainder != 0)
            {
                // Resto del reparto al tipo con más importe.
                var topRate = rates[0];
                // Ties keep the lowest rate, since the rates are walked in ascending order and
                // only a strictly larger absolute gross wins.
                foreach (var r in rates.Skip(1))
                    if (Math.Abs(map[r]) > Math.Abs(map[topRate])) topRate = r;
                shares[topRate] = shares.GetValueOrDefault(topRate) + remainder;
            }
        }

        // On a negative total the share is added back rather than subtracted, which moves every
        // rate toward zero.
        int sign = grossTotal < 0 ? -1 : 1;
        var entries = new List<TaxBreakdownEntry>(rates.Count);
        foreach (var r in rates)
        {
            var gross = map[r] - sign * shares.GetValueOrDefault(r);
            if (gross == 0) continue;
            var baseCents = BaseFromGross(gross, r);
            entries.Add(new TaxBreakdownEntry(r, gross, baseCents, gross - baseCents));
        }

        return new TaxBreakdownResult(
            entries,
            entries.Sum(e => e.GrossCents),
            entries.Sum(e => e.BaseCents),
            entries.Sum(e => e.TaxCents));
    }

    /// <summary>Base imponible (sin IVA) de un importe bruto, preservando el signo.</summary>
    private static long BaseFromGross(long grossCents, double taxRate)
    {
        int sign = grossCents < 0 ? -1 : 1;
        // E.g. 1100 cents at 10% gives a base of 1000 and a tax of 100; with 1000 cents at 21% the
        // base is 826.4, which rounds to 826 with a tax of 174.
        return sign * JsMath.RoundToLong(Math.Abs(grossCents) / (1 + taxRate / 100));
    }
}
