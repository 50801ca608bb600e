using System.Globalization;
using System.Text;
using ElbeVio.Pos.Core.Invoicing;

namespace ElbeVio.Pos.Core.Verifactu;

/// <summary>Formatos de los campos VERI*FACTU: importes, fechas, NIF y textos limpios.</summary>
public static class VerifactuFormat
{
    /// <summary>Texto en una línea: blancos y controles seguidos quedan en un espacio, recortado y como mucho <paramref name="max"/> caracteres.</summary>
    public static string CleanText(string? value, int max)
    {
        var text = new StringBuilder();
        var pendingSpace = false;
        foreach (var c in JsMath.Trim(value))
        {
            if (JsMath.IsJsWhiteSpace(c) || char.IsControl(c))
            {
                pendingSpace = true;
                continue;
            }

            if (pendingSpace && text.Length > 0)
                text.Append(' ');
            pendingSpace = false;
            text.Append(c);
        }

        return JsMath.Trim(text.Length > max ? text.ToString(0, max) : text.ToString());
    }

    /// <summary>Céntimos con punto decimal y dos cifras: 12345 → "123.45", -5 → "-0.05".</summary>
    public static string FormatAmount(long cents)
    {
        var abs = Math.Abs((decimal)cents);
        return (cents < 0 ? "-" : "") + (abs / 100m).ToString("0.00", CultureInfo.InvariantCulture);
    }

    /// <summary>NIF en mayúsculas sin blancos ni separadores; null si queda vacío.</summary>
    public static string? NormalizeNif(string? nif)
    {
        var clean = TaxIdValidator.Clean(nif);
        return clean.Length == 0 ? null : clean;
    }

    /// <summary>Fecha de expedición: "dd-MM-yyyy".</summary>
    public static string FormatFechaAeat(DateTimeOffset value) => value.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture);

    /// <summary>Fecha, hora y huso: "2024-01-01T19:20:30+01:00" (nunca "Z").</summary>
    public static string FormatFechaHoraHuso(DateTimeOffset value) =>
        value.ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);
}
