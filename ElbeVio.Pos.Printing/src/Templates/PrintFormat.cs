using System.Globalization;
using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Printing.Templates;

/// <summary>
/// Formatos de impresión comunes a las plantillas: dinero en notación española (€ con separador
/// de miles y coma decimal), tipos de IVA y la fecha/hora local del documento.
/// </summary>
public static class PrintFormat
{
    /// <summary>100 → "1,00"; 12345 → "123,45"; 123456 → "1.234,56" (importes en céntimos).</summary>
    public static string Amount(long cents)
    {
        // Math.Abs(long.MinValue) would throw on overflow. That value is formatted from
        // long.MaxValue with a leading minus instead.
        var abs = cents == long.MinValue ? long.MaxValue : Math.Abs(cents);
        var entero = (abs / 100) .ToString(CultureInfo.InvariantCulture);
        var grouped = new System.Text.StringBuilder(entero.Length + 6);
        if (cents < 0)
        {
            grouped.Append('-');
        }

        for (var i = 0; i < entero.Length; i++)
        {
            // Inserts a dot before each group of three digits counted from the right: "1234567" →
            // "1.234.567".
            if (i > 0 && (entero.Length - i) % 3 == 0)
            {
                grouped.Append('.');
            }

            grouped.Append(entero[i]);
        }

        // Cents are always two digits: 5 → "0,05".
        grouped.Append(',').Append((abs % 100).ToString("00", CultureInfo.InvariantCulture));
        return grouped.ToString();
    }

    /// <summary>"1,23 €".</summary>
    public static string Euros(long cents) => Amount(cents) + " €";

    /// <summary>"+1,00 €" para cambios con sobreprecio; "0,00 €" sin signo.</summary>
    public static string SignedEuros(long cents) => (cents > 0 ? "+" : string.Empty) + Euros(cents);

    /// <summary>0 → "0%", 21 → "21%", 10.5 → "10,5%".</summary>
    public static string Rate(double rate) =>
        Math.Round(rate, 2).ToString("0.##", CultureInfo.InvariantCulture).Replace('.', ',') + "%";

    /// <summary>
    /// Invariant culture and quoted separators keep the output identical on any machine culture.
    /// The value is printed in its own offset, with no conversion.
    /// </summary>
    public static string DateTime(DateTimeOffset value) => value.ToString("dd'/'MM'/'yyyy HH':'mm':'ss", CultureInfo.InvariantCulture);

    public static string DateTimeShort(DateTimeOffset value) => value.ToString("dd'/'MM'/'yyyy HH':'mm", CultureInfo.InvariantCulture);

    public static string Date(DateTimeOffset value) => value.ToString("dd'/'MM'/'yyyy", CultureInfo.InvariantCulture);

    /// <summary>Etiqueta del medio de pago (CASH→"Efectivo", CARD→"Tarjeta", resto→"Otro").</summary>
    public static string PaymentMethod(PaymentMethod method) => method switch
    {
        global::ElbeVio.Pos.Core.Contract.PaymentMethod.Cash => "Efectivo",
        global::ElbeVio.Pos.Core.Contract.PaymentMethod.Card => "Tarjeta",
        _ => "Otro",
    };

    /// <summary>Título del documento por tipo de factura AEAT.</summary>
    public static string DocumentTitle(InvoiceType type) => type switch
    {
        InvoiceType.F1 => "FACTURA",
        InvoiceType.R1 or InvoiceType.R5 => "FACTURA RECTIFICATIVA",
        _ => "FACTURA SIMPLIFICADA",
    };
}
