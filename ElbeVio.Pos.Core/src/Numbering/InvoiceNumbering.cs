using System.Globalization;
using System.Text.RegularExpressions;
using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Core.Numbering;

/// <summary>Formato canónico de numeración de facturas del POS.</summary>
/// <remarks>
/// <para>
/// El formato es <c>SERIE-EEEE-NNNNNN</c>. La serie es la letra (<c>T</c> simplificada,
/// <c>F</c> completa, <c>R</c> rectificativa) seguida del código del terminal. <c>EEEE</c>
/// es el ejercicio fiscal y <c>NNNNNN</c> la secuencia, de 1 a <see cref="MaxSequence"/>.
/// </para>
/// </remarks>
public static partial class InvoiceNumbering
{
    /// <summary>Mayor secuencia representable en la parte numérica del número.</summary>
    public const int MaxSequence = 999999;

    /// <summary>La letra de serie que corresponde a un tipo de factura.</summary>
    public static SeriesLetter SeriesLetterFor(InvoiceType type) => type switch
    {
        InvoiceType.F2 => SeriesLetter.T,
        InvoiceType.F1 => SeriesLetter.F,
        InvoiceType.R1 or InvoiceType.R5 => SeriesLetter.R,
        _ => throw new ArgumentOutOfRangeException(nameof(type), type, "Tipo de factura desconocido"),
    };

    /// <summary>Une la letra de serie y el código de terminal en el prefijo visible.</summary>
    public static string TerminalSeries(SeriesLetter letter, string seriesCode) =>
        $"{letter}{seriesCode}";

    /// <summary>El prefijo visible de una factura del tipo dado en un terminal.</summary>
    public static string TerminalSeriesForType(InvoiceType type, string seriesCode) =>
        TerminalSeries(SeriesLetterFor(type), seriesCode);

    /// <summary>La familia de series de un terminal, derivada del código de secuencia.</summary>
    public static TerminalSeries TerminalSeriesSet(string seriesCode) => new()
    {
        Simplified = TerminalSeries(SeriesLetter.T, seriesCode),
        Complete = TerminalSeries(SeriesLetter.F, seriesCode),
        Rectifying = TerminalSeries(SeriesLetter.R, seriesCode),
    };

    /// <summary>La serie que corresponde emitir a un tipo de factura en un terminal.</summary>
    /// <exception cref="ArgumentNullException">Si no se pasan las series del terminal.</exception>
    public static string SeriesFor(InvoiceType type, TerminalSeries series)
    {
        // The null check must come before the switch, which reads a member of `series` in every
        // arm.
        ArgumentNullException.ThrowIfNull(series);
        // `SeriesLetterFor` throws for unknown types, so the default arm only ever receives R.
        return SeriesLetterFor(type) switch
        {
            SeriesLetter.T => series.Simplified,
            SeriesLetter.F => series.Complete,
            _ => series.Rectifying,
        };
    }

    /// <summary>True si es un prefijo de terminal valido (T, F o R seguido de 1 a 8 alfanumericos).</summary>
    public static bool IsValidSeries(string? series) =>
        series != null && SeriesPattern().IsMatch(series);

    /// <summary>
    /// `\z` is used instead of `$` so that a trailing newline is not accepted. Only uppercase is
    /// allowed, so a lowercase series fails.
    /// </summary>
    [GeneratedRegex("^[TFR][A-Z0-9]{1,8}\\z", RegexOptions.CultureInvariant)]
    private static partial Regex SeriesPattern();

    /// <summary>Formatea <c>SERIE-EEEE-NNNNNN</c>.</summary>
    /// <exception cref="ArgumentException">Si la serie no es un prefijo de terminal valido.</exception>
    /// <exception cref="ArgumentOutOfRangeException">Si el ano o la secuencia quedan fuera de rango.</exception>
    public static string Format(string series, int fiscalYear, int sequence)
    {
        if (!IsValidSeries(series))
            throw new ArgumentException($"Serie de terminal invalida: {series}", nameof(series));
        // Keeping the year to four digits means the output always matches the `EEEE` group that
        // `Parse` expects.
        if (fiscalYear is < 2000 or > 9999)
            throw new ArgumentOutOfRangeException(nameof(fiscalYear), fiscalYear, "Ano fiscal invalido");
        // The upper limit keeps the sequence to six digits. For example, `("TA1", 2025, 42)` gives
        // `"TA1-2025-000042"`.
        if (sequence is < 1 or > MaxSequence)
            throw new ArgumentOutOfRangeException(nameof(sequence), sequence, "Secuencia invalida");

        // Using the invariant culture means the digits do not depend on the terminal's regional
        // settings.
        return string.Create(
            CultureInfo.InvariantCulture,
            $"{series}-{fiscalYear}-{sequence:000000}");
    }

    /// <summary>Descompone un numero ya emitido. Nunca lanza; devuelve null si el formato no es valido.</summary>
    public static ParsedInvoiceNumber? Parse(string? value)
    {
        if (value == null)
            return null;

        var match = NumberPattern().Match(value);
        if (!match.Success)
            return null;

        // Six digits always fit in an int. `"000000"` matches the pattern but is rejected here,
        // since sequences start at 1.
        var sequence = int.Parse(match.Groups[4].Value, CultureInfo.InvariantCulture);
        if (sequence < 1)
            return null;

        // Group 1 can only be T, F or R, so this parse always matches a `SeriesLetter` name.
        var letter = Enum.Parse<SeriesLetter>(match.Groups[1].Value);
        return new ParsedInvoiceNumber(
            Series: match.Groups[1].Value + match.Groups[2].Value,
            Letter: letter,
            SeriesCode: match.Groups[2].Value,
            FiscalYear: int.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture),
            Sequence: sequence);
    }

    /// <summary>
    /// Unlike `Format`, this pattern does not range-check the year, so any four digits are
    /// accepted.
    /// </summary>
    [GeneratedRegex("^([TFR])([A-Z0-9]{1,8})-([0-9]{4})-([0-9]{6})\\z", RegexOptions.CultureInvariant)]
    private static partial Regex NumberPattern();
}
