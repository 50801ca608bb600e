using System.Globalization;
using System.Text;

namespace ElbeVio.Pos.Printing.EscPos;

/// <summary>
/// Codificación Code Page 858 (Europa Occidental con símbolo del euro) — la que usan la gran mayoría
/// de impresoras térmicas ESC/POS, y se selecciona de forma estándar con ESC t 19.
/// </summary>
public static class Cp858
{
    /// <summary>
    /// Mapa de bytes 0x80–0xFF → carácter Unicode (mitad alta de CP858).
    /// Cubre acentos, Ñ/ñ, ¿¡ç, vocales acentuadas, €, etc.
    /// </summary>
    private const string High =
        "ÇüéâäàåçêëèïîìÄÅÉæÆôöòûùÿÖÜø£Ø×ƒáíóúñÑªº¿®¬½¼¡«»░▒▓│┤ÁÂÀ©╣║╗╝¢¥┐" +
        "└┴┬├─┼ãÃ╚╔╩╦╠═╬¤ðÐÊËÈ€ÍÎÏ┘┌█▄¦Ì▀ÓßÔÒõÕµþÞÚÛÙýÝ¯´\u00AD±‗¾¶§÷¸°¨·¹³²■\u00A0";

    /// <summary>
    /// Reverse of High: each character maps to 0x80 plus its index. Built once per process; ASCII
    /// is not in it and is handled in AppendChar.
    /// </summary>
    private static readonly Dictionary<char, byte> ToByte = BuildMap();

    /// <summary>
    /// Sustituciones "amables" para caracteres fuera de CP858: son la mejor aproximación visual sin dejar vacíos.
    /// </summary>
    private static readonly Dictionary<char, string> Substitutions = new()
    {
        ['’'] = "'", ['‘'] = "'", ['‚'] = "'", ['′'] = "'",
        ['”'] = "\"", ['“'] = "\"", ['„'] = "\"",
        ['–'] = "-", ['—'] = "-", ['−'] = "-", ['‐'] = "-", ['‑'] = "-",
        ['…'] = "...", ['•'] = "·",
        ['\u2009'] = " ", ['\u202F'] = " ", ['\u2007'] = " ", ['\u00A0'] = " ",
        ['₧'] = "Pts", ['™'] = "TM",
        ['Œ'] = "OE", ['œ'] = "oe",
    };

    /// <summary>Devuelve el carácter que verá la impresora para un byte CP858.</summary>
    public static char Decode(byte b) => b < 0x80 ? (char)b : High[b - 0x80];

    /// <summary>Codifica texto a bytes CP858 (ASCII imprimible + Latin-1 + €).</summary>
    public static byte[] Encode(string text)
    {
        ArgumentNullException.ThrowIfNull(text);
        var output = new List<byte>(text.Length);
        foreach (var c in text)
            AppendChar(c, output);
        return output.ToArray();
    }

    /// <summary>
    /// Texto exactamente como lo imprimiría la impresora (sustituciones aplicadas, restos descartados).
    /// Es lo que debe servir para calcular columnas: el original puede tener caracteres que cuestan un byte y se pintan fuera.
    /// </summary>
    public static string Printable(string text)
    {
        var bytes = Encode(text);
        var sb = new StringBuilder(bytes.Length);
        foreach (var b in bytes)
            sb.Append(Decode(b));
        return sb.ToString();
    }

    /// <summary>Longitud en caracteres que se imprimirán, que puede no coincidir con la del original.</summary>
    public static int PrintedLength(string text) => Encode(text).Length;

    private static void AppendChar(char c, List<byte> output)
    {
        // ASCII imprimible y control básico (salto de línea, tabulado).
        if (c >= 0x20 && c < 0x7F) { output.Add((byte)c); return; }
        // Tabs and line breaks become a single space so a text fragment can never start a new
        // printer line outside the NewLine op, and column counts stay one byte per character.
        if (c is '\t' or '\n' or '\r') { output.Add((byte)' '); return; }
        // Other C0 controls and DEL are dropped rather than sent, since the printer could read
        // them as commands.
        if (c < ' ' || c == 0x7F) return;

        if (Substitutions.TryGetValue(c, out var sub))
        {
            // Substitutes may expand to several bytes ("…" gives three), so PrintedLength can
            // exceed the source length.
            foreach (var sc in sub)
                if (ToByte.TryGetValue(sc, out var sb)) output.Add(sb);
                else if (sc < 0x7F) output.Add((byte)sc);
            return;
        }

        // Checked after Substitutions, so the no-break space U+00A0 (also in High) is printed as
        // an ordinary space.
        if (ToByte.TryGetValue(c, out var b)) { output.Add(b); return; }

        // Caracter combinado o sustituto no representable: descarta acentos separados (á → a).
        if (char.IsSurrogate(c))
        {
            // A surrogate pair yields one "?": the high half writes it and the low half is
            // skipped.
            if (char.IsHighSurrogate(c)) output.Add((byte)'?');
            return;
        }

        var decomposed = c.ToString().Normalize(NormalizationForm.FormD);
        var ascii = decomposed.FirstOrDefault(ch => CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark);
        // Only a real decomposition whose base is printable ASCII counts; "ǎ" decomposes to 'a'
        // plus a mark and prints "a".
        if (decomposed.Length > 1 && ascii != default && ascii < 0x7F && ascii >= ' ')
        {
            output.Add((byte)ascii);
            return;
        }

        // Formato/marcas de combinación perdidas: no dejan hueco. Lo que sí se pinta como carácter, "?".
        var category = CharUnicodeInfo.GetUnicodeCategory(c);
        // Format characters and lone combining marks print nothing, so they take no column.
        if (category is UnicodeCategory.NonSpacingMark or UnicodeCategory.Format) return;

        output.Add((byte)'?');
    }

    private static Dictionary<char, byte> BuildMap()
    {
        var map = new Dictionary<char, byte>(128);
        // Later duplicates would overwrite earlier ones; with 128 distinct characters each byte
        // maps back exactly.
        for (var i = 0; i < High.Length; i++)
            map[High[i]] = (byte)(0x80 + i);
        return map;
    }
}
