using System.Text.RegularExpressions;

namespace ElbeVio.Pos.Core.Invoicing;

/// <summary>
/// Local validation of the customer's tax id (NIF / CIF / NIE / NIF-IVA)
/// before it is put on an invoice.
///
/// Besides the format, the control letter or digit of Spanish ids is checked,
/// so a typo is caught before it reaches an invoice. Pure and network-free.
/// The patterns are source-generated regular expressions.
/// </summary>
public static partial class TaxIdValidator
{
    private const string DniLetters = "TRWAGMYFPDXBNJZSQVHLCKE";
    private const string CifControlLetters = "JABCDEFGHI";

    // Country prefixes accepted for an EU intra-community VAT number.
    private static readonly HashSet<string> EuVatPrefixes = new(StringComparer.Ordinal)
    {
        "AT", "BE", "BG", "CY", "CZ", "DE", "DK", "EE", "EL", "FI",
        "FR", "HR", "HU", "IE", "IT", "LT", "LU", "LV", "MT", "NL",
        "PL", "PT", "RO", "SE", "SI", "SK", "XI"
    };

    /// <summary>
    /// Eight digits plus one letter. \z rather than $ so a trailing newline cannot slip through.
    /// </summary>
    [GeneratedRegex("^([0-9]{8})([A-Z])\\z", RegexOptions.CultureInvariant)]
    private static partial Regex DniPattern();

    [GeneratedRegex("^([KLM])([0-9]{7})([A-Z])\\z", RegexOptions.CultureInvariant)]
    private static partial Regex KlmPattern();

    [GeneratedRegex("^([XYZ])([0-9]{7})([A-Z])\\z", RegexOptions.CultureInvariant)]
    private static partial Regex NiePattern();

    /// <summary>
    /// The last character may be a digit or one of A–J, because some organisation letters use a
    /// letter control and others a digit control.
    /// </summary>
    [GeneratedRegex("^([ABCDEFGHJNPQRSUVW])([0-9]{7})([0-9A-J])\\z", RegexOptions.CultureInvariant)]
    private static partial Regex CifPattern();

    /// <summary>
    /// Two-letter prefix and 2–12 body characters. The prefix is checked against EuVatPrefixes
    /// separately, so this pattern only governs the shape.
    /// </summary>
    [GeneratedRegex("^[A-Z]{2}[0-9A-Z+*]{2,12}\\z", RegexOptions.CultureInvariant)]
    private static partial Regex EuVatPattern();

    /// <summary>Cleans a raw entry: uppercase and drop blanks, hyphens, dots, slashes and underscores.</summary>
    public static string Clean(string? raw)
    {
        // Null and empty both clean to "", which Validate reports as a missing id.
        if (string.IsNullOrEmpty(raw))
            return "";

        // Upper-case and drop blanks, hyphens, slashes, dots and underscores, so
        // "es-12 345 678z" validates exactly like "ES12345678Z".
        var cleaned = new System.Text.StringBuilder(raw!.Length);
        // Upper-case first so the patterns, which only accept A–Z, also match lower-case entries.
        var upper = raw.ToUpperInvariant();
        for (int i = 0; i < upper.Length; i++)
        {
            char c = upper[i];
            if (!(JsMath.IsJsWhiteSpace(c) || c is '-' or '.' or '/' or '_'))
                cleaned.Append(c);
        }
        return cleaned.ToString();
    }

    /// <summary>Validates a raw entry, returning the cleaned value or why it fails.</summary>
    public static TaxIdResult Validate(string? raw)
    {
        var t = Clean(raw);
        if (t.Length == 0)
            return TaxIdResult.Fail("Falta el NIF/CIF del cliente");

        // A Spanish NIF/NIE/CIF typed as "ESxxxxxxxxx"; bare 9-char ids are tried
        // on their own (a NIE starts with X/Y/Z, never the country prefix).
        var rest = t.StartsWith("ES", StringComparison.Ordinal) && t.Length == 11 ? t.Substring(2) : t;

        // Nine characters starting with a digit, X/Y/Z or K/L/M are always judged as a person id.
        // If that check fails they are never retried as a CIF or VAT number.
        if (rest.Length == 9 && "0123456789XYZKLM".Contains(rest[0], StringComparison.Ordinal))
        {
            if (rest[0] == 'X' || rest[0] == 'Y' || rest[0] == 'Z')
            {
                if (!IsValidNie(rest))
                    return TaxIdResult.Fail("El NIE no es válido (revisa la letra de control)");
                return TaxIdResult.Ok(TaxIdKind.Nie, rest, null);
            }
            if (!IsValidPersonNif(rest))
                return TaxIdResult.Fail("El NIF no es válido (revisa la letra de control)");
            return TaxIdResult.Ok(TaxIdKind.Nif, rest, null);
        }

        if (CifPattern().IsMatch(rest))
        {
            if (!IsValidCif(rest))
                return TaxIdResult.Fail("El CIF no es válido (revisa el dígito de control)");
            return TaxIdResult.Ok(TaxIdKind.Cif, rest, null);
        }

        // The prefix comes from the cleaned value, not the stripped one. ES is not in the set, so
        // an ES entry that is not 11 characters falls through to the final failure.
        var prefix = t.Length >= 2 ? t.Substring(0, 2) : t;
        if (EuVatPrefixes.Contains(prefix))
        {
            if (!EuVatPattern().IsMatch(t))
                return TaxIdResult.Fail("El NIF-IVA intracomunitario no tiene un formato válido");
            // The VAT number is returned with its prefix kept.
            return TaxIdResult.Ok(TaxIdKind.NifIva, t, prefix);
        }

        return TaxIdResult.Fail(
            "El NIF/CIF no es válido. Usa un NIF, NIE o CIF español, o un NIF-IVA de la UE con su prefijo de país");
    }

    /// <summary>
    /// The number modulo 23 indexes the letter table. For example, 12345678 % 23 = 14, so the 15th
    /// letter is the expected one.
    /// </summary>
    private static char DniLetter(long number) => DniLetters[(int)(number % 23)];

    private static bool IsValidPersonNif(string nif)
    {
        var m = DniPattern().Match(nif);
        if (m.Success)
            return DniLetter(long.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture)) == m.Groups[2].Value[0];
        // K, L and M ids carry seven digits. The control letter is computed on those digits alone.
        m = KlmPattern().Match(nif);
        if (!m.Success)
            return false;
        return DniLetter(long.Parse(m.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture)) == m.Groups[3].Value[0];
    }

    private static bool IsValidNie(string nie)
    {
        var m = NiePattern().Match(nie);
        if (!m.Success)
            return false;
        // X, Y and Z stand for a leading 0, 1 and 2, making an eight-digit number. For example,
        // Y1234567 is checked as 11234567.
        var prefix = m.Groups[1].Value[0] switch { 'X' => "0", 'Y' => "1", _ => "2" };
        return DniLetter(long.Parse(prefix + m.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture)) == m.Groups[3].Value[0];
    }

    private static bool IsValidCif(string cif)
    {
        var m = CifPattern().Match(cif);
        if (!m.Success)
            return false;
        char org = m.Groups[1].Value[0];
        string digits = m.Groups[2].Value;
        char control = m.Groups[3].Value[0];

        int sum = 0;
        // Even positions are doubled and their digits summed, so 7 becomes 14, which adds 1+4=5.
        // Odd positions are added as they are.
        for (int i = 0; i < 7; i++)
        {
            int d = digits[i] - '0';
            if (i % 2 == 1)
                sum += d;
            else
            {
                int doubled = d * 2;
                sum += (doubled / 10) + (doubled % 10);
            }
        }
        // For digits 1234567, the doubled positions give 2+6+1+5=14 and the others give 2+4+6=12,
        // so the sum is 26. The control digit is (10-6)%10=4, and the control letter is
        // CifControlLetters[4]='D'. A sum ending in 0 gives digit 0 rather than 10.
        int digit = (10 - (sum % 10)) % 10;
        char letter = CifControlLetters[digit];

        if ("PQRSWN".Contains(org, StringComparison.Ordinal))
            return control == letter;                             // letter control
        if ("ABEH".Contains(org, StringComparison.Ordinal))
            return control == (char)('0' + digit);                // digit control
        // Any other organisation letter accepts either the digit or the letter form.
        return control == (char)('0' + digit) || control == letter;
    }
}
