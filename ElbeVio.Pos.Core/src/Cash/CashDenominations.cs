/*
 * Models euro cash as cent values for counting a till: a fixed table of notes and coins from 500 €
 * down to 1 ct, and counted lines whose subtotal is value times count. Labels show whole-euro
 * values without decimals and pass every other amount to Money for formatting.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ElbeVio.Pos.Core.Cash;

public sealed record CashDenomination(long ValueCents, bool IsBill)
{
    /// <summary>Anzeige-Label: 500 → "5 €", 5 → "0,05 €"</summary>
    public string Label => ValueCents % 100 == 0
        ? $"{(ValueCents / 100).ToString(CultureInfo.InvariantCulture)} €"
        : Money.FromCents(ValueCents).ToDisplayString();
}

public static class CashDenominations
{
    /// <summary>
    /// Euro-Stückelung für Bargeld: Scheine 5 €–500 €, Münzen 1 ct–2 €.
    /// </summary>
    public static IReadOnlyList<CashDenomination> Euro { get; } = new[]
    {
        new CashDenomination(500_00, true),  // 500 €
        new CashDenomination(200_00, true),  // 200 €
        new CashDenomination(100_00, true),  // 100 €
        new CashDenomination(50_00, true),   // 50 €
        new CashDenomination(20_00, true),   // 20 €
        new CashDenomination(10_00, true),   // 10 €
        new CashDenomination(5_00, true),    // 5 €
        new CashDenomination(2_00, false),   // 2 €
        new CashDenomination(1_00, false),   // 1 €
        new CashDenomination(50, false),     // 50 ct
        new CashDenomination(20, false),     // 20 ct
        new CashDenomination(10, false),     // 10 ct
        new CashDenomination(5, false),      // 5 ct
        new CashDenomination(2, false),      // 2 ct
        new CashDenomination(1, false),      // 1 ct
    };

    /// <summary>
    /// Needs an exact cent match against the fixed table, so 50 gives true and 25 gives false.
    /// </summary>
    public static bool IsValid(long valueCents) => Euro.Any(d => d.ValueCents == valueCents);
}

public sealed record CashCountLine(long ValueCents, int Count)
{
    /// <summary>
    /// Multiplies in long, so 20 ct counted 7 times gives 140; a zero count gives 0.
    /// </summary>
    public long SubtotalCents => ValueCents * Count;
}
