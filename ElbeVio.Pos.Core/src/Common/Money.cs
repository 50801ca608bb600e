using System.Globalization;
using System.Text;

namespace ElbeVio.Pos.Core;

/// <summary>Un importe en céntimos de euro, mostrado en notación española: 123456 → "1.234,56 €".</summary>
public readonly record struct Money(long Cents)
{
    public static Money FromCents(long cents) => new(cents);

    /// <summary>Miles con punto, decimales con coma y el símbolo detrás: "-12,50 €".</summary>
    public string ToDisplayString()
    {
        var abs = Cents == long.MinValue ? long.MaxValue : Math.Abs(Cents);
        var units = (abs / 100).ToString(CultureInfo.InvariantCulture);
        var text = new StringBuilder(units.Length + 8);
        if (Cents < 0)
            text.Append('-');
        for (var i = 0; i < units.Length; i++)
        {
            if (i > 0 && (units.Length - i) % 3 == 0)
                text.Append('.');
            text.Append(units[i]);
        }

        return text.Append(',').Append((abs % 100).ToString("00", CultureInfo.InvariantCulture)).Append(" €").ToString();
    }

    public override string ToString() => ToDisplayString();
}
