namespace ElbeVio.Pos.Core;

/// <summary>Las reglas de JavaScript que el TPV replica: <c>String.prototype.trim</c> y <c>Math.round</c>.</summary>
public static class JsMath
{
    /// <summary>Como <c>String(s ?? '').trim()</c>: null da "".</summary>
    public static string Trim(string? value)
    {
        if (string.IsNullOrEmpty(value))
            return string.Empty;
        int start = 0, end = value.Length - 1;
        while (start <= end && IsJsWhiteSpace(value[start])) start++;
        while (end >= start && IsJsWhiteSpace(value[end])) end--;
        return value[start..(end + 1)];
    }

    /// <summary>Los blancos y fines de línea que recorta <c>trim()</c> de JavaScript.</summary>
    public static bool IsJsWhiteSpace(char c) => c switch
    {
        '\t' or '\n' or '\v' or '\f' or '\r' or ' ' or '\u00A0' or '\u1680' or '\u2028' or '\u2029'
            or '\u202F' or '\u205F' or '\u3000' or '\uFEFF' => true,
        >= '\u2000' and <= '\u200A' => true,
        _ => false,
    };

    /// <summary>Como <c>Math.round</c>: las mitades van hacia +infinito (-2.5 → -2, 2.5 → 3).</summary>
    public static double Round(double value)
    {
        var floor = Math.Floor(value);
        return value - floor >= 0.5 ? floor + 1 : floor;
    }

    public static long RoundToLong(double value) => (long)Round(value);
}
