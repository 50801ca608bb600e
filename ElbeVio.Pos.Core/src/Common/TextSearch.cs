using System.Globalization;
using System.Text;

namespace ElbeVio.Pos.Core;

/// <summary>Búsqueda de texto sin tildes ni mayúsculas: "España" se busca como "espana".</summary>
public static class TextSearch
{
    public static string Normalize(string? text)
    {
        var decomposed = JsMath.Trim(text).Normalize(NormalizationForm.FormD);
        var plain = new StringBuilder(decomposed.Length);
        foreach (var c in decomposed)
        {
            if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                plain.Append(char.ToLowerInvariant(c));
        }

        return plain.ToString().Normalize(NormalizationForm.FormC);
    }

    /// <summary>Cada palabra de la búsqueda aparece en el texto; una búsqueda vacía lo acepta todo.</summary>
    public static bool Matches(string? text, string? query)
    {
        var haystack = Normalize(text);
        return Normalize(query)
            .Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries)
            .All(word => haystack.Contains(word, StringComparison.Ordinal));
    }
}
