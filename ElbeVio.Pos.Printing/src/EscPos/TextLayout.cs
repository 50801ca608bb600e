using System.Text;

namespace ElbeVio.Pos.Printing.EscPos;

public static class TextLayout
{
    /// <summary>
    /// Any paper other than 58 mm is treated as 48 columns.
    /// </summary>
    public static int ColumnsFor(PaperWidth paper) => paper switch
    {
        PaperWidth.Mm58 => 32,
        _ => 48,
    };

    public static IReadOnlyList<string> Wrap(string text, int width)
    {
        ArgumentOutOfRangeException.ThrowIfLessThan(width, 1);
        var lines = new List<string>();
        // Null, empty or whitespace-only text yields no lines at all, not one empty line.
        if (string.IsNullOrWhiteSpace(text)) return lines;

        // Wrap each paragraph independently; a newline marks a paragraph break.
        foreach (var paragraph in text.Replace("\r\n", "\n", StringComparison.Ordinal).Split('\n'))
        {
            var current = new StringBuilder();
            // Splitting on null separators breaks on any whitespace, and empty entries drop runs
            // of spaces.
            foreach (var word in paragraph.Split(default(char[]?), StringSplitOptions.RemoveEmptyEntries))
            {
                var part = word;
                if (part.Length > width)
                {
                    if (current.Length > 0)
                    {
                        lines.Add(current.ToString());
                        current.Clear();
                    }
                    // Words longer than the width are hard-split into full-width chunks; the
                    // remainder (1 to width characters) then joins the normal flow. With width 10,
                    // a 23-character word gives two 10-character lines and a 3-character
                    // remainder.
                    for (; part.Length > width; part = part[width..])
                        lines.Add(part[..width]);
                }

                if (current.Length == 0)
                {
                    current.Append(part);
                    continue;
                }

                // The +1 counts the joining space, so a finished line never exceeds width.
                if (current.Length + 1 + part.Length <= width)
                {
                    current.Append(' ').Append(part);
                    continue;
                }

                lines.Add(current.ToString());
                current.Clear().Append(part);
            }

            if (current.Length > 0) lines.Add(current.ToString());
        }

        return lines;
    }

    /// <summary>
    /// A left/right pair on one ticket row: the left text wraps in the space left beside the
    /// right text (never overlapping it), and the right text sits at the end of the first row.
    /// Right text longer than half the width goes on its own right-aligned row after the left
    /// text instead. <paramref name="indent"/> spaces are reserved at the start of every row
    /// for nested-line indentation.
    /// </summary>
    public static IReadOnlyList<string> LeftRight(string? left, string? right, int width, int indent = 0)
    {
        left ??= string.Empty;
        right ??= string.Empty;
        var pad = new string(' ', Math.Max(0, indent));

        if (right.Length == 0)
        {
            var leftLines = Wrap(left, Math.Max(1, width - indent));
            // An empty row is still returned so the caller always gets at least one line.
            return leftLines.Count > 0
                ? leftLines.Select(l => pad + l).ToList()
                : [string.Empty];
        }

        // When right text exceeds half the width, it moves to its own row instead of squeezing the
        // left column. If it is at least the full width it is emitted unpadded and may overflow.
        if (right.Length > width / 2)
        {
            var rows = Wrap(left, Math.Max(1, width - indent)).Select(l => pad + l).ToList();
            rows.Add(right.Length >= width ? right : right.PadLeft(width));
            return rows;
        }

        // One column is kept as a gap before the right text. With width 32, indent 2 and right
        // "12.50", the left text wraps at 24.
        var leftWidth = Math.Max(1, width - indent - right.Length - 1);
        var wrapped = Wrap(left, leftWidth);
        if (wrapped.Count == 0) return [right.PadLeft(width)];

        var lines = new List<string>(wrapped.Count);
        for (var i = 0; i < wrapped.Count; i++)
        {
            lines.Add(i == 0
                ? pad + wrapped[0].PadRight(width - indent - right.Length) + right
                : pad + wrapped[i]);
        }

        return lines;
    }

    /// <summary>
    /// Renders one table row from columns, each value padded to its column width.
    /// </summary>
    public static string Row(IReadOnlyList<TableColumn> columns, params string[] values)
    {
        ArgumentNullException.ThrowIfNull(columns);
        ArgumentNullException.ThrowIfNull(values);
        var sb = new StringBuilder();
        for (var i = 0; i < columns.Count; i++)
        {
            var value = i < values.Length ? values[i] ?? string.Empty : string.Empty;
            var column = columns[i];
            sb.Append(column.Align switch
            {
                TextAlign.Center => value.PadLeft((column.Width + value.Length) / 2).PadRight(column.Width),
                TextAlign.Right => value.PadLeft(column.Width),
                _ => value.PadRight(column.Width),
            });
        }

        // Trailing padding is trimmed, so rows never end in spaces and a missing last value adds
        // nothing.
        return sb.ToString().TrimEnd();
    }

    public static string Center(string text, int width) =>
        text.Length >= width ? text : new string(' ', (width - text.Length) / 2) + text;
}
