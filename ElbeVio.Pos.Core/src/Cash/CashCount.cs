namespace ElbeVio.Pos.Core.Cash;

using System.Buffers;
using System.Text;
using System.Text.Json;

/// <summary>
/// Zählung des Bargelds in der Kasse nach Stückelung (Scheine und Münzen in Euro).
/// Die Zeilen sind nach Wert absteigend sortiert, Zeilen mit Anzahl Null entfallen.
/// Wird als JSON-Dokument gespeichert (<see cref="ToJson"/> / <see cref="FromJson"/>).
/// </summary>
public sealed record CashCount
{
    /// <summary>Höchste zulässige Stückzahl je Stückelung.</summary>
    public const int MaxCount = 9999;

    /// <summary>Leere Zählung ohne Zeilen.</summary>
    public static CashCount Empty { get; } = new CashCount([]);

    /// <summary>
    /// Only reached through From and Empty, so every instance keeps the sorted, zero-free line
    /// rule.
    /// </summary>
    private CashCount(IReadOnlyList<CashCountLine> lines)
    {
        Lines = lines;
    }

    /// <summary>Die gezählten Zeilen, nach Wert absteigend.</summary>
    public IReadOnlyList<CashCountLine> Lines { get; }

    /// <summary>Summe aller Zeilen in Cent.</summary>
    public long TotalCents => Lines.Sum(l => l.SubtotalCents);

    /// <summary>Wahr, wenn keine Zeile vorhanden ist.</summary>
    public bool IsEmpty => Lines.Count == 0;

    /// <summary>Stückzahl für den angegebenen Wert, <c>0</c> wenn nicht vorhanden.</summary>
    public int CountOf(long valueCents)
    {
        // A missing denomination yields 0, never an exception.
        return Lines.FirstOrDefault(l => l.ValueCents == valueCents)?.Count ?? 0;
    }

    /// <summary>
    /// Baut eine Zählung aus Paaren Wert→Anzahl. Doppelte Werte werden addiert, Nullen entfallen.
    /// Ungültige Stückelungen oder Anzahlen außerhalb von 0 bis <see cref="MaxCount"/> lösen eine <see cref="PosException"/> aus.
    /// </summary>
    public static CashCount From(IEnumerable<KeyValuePair<long, int>> counts)
    {
        ArgumentNullException.ThrowIfNull(counts);

        Dictionary<long, int> totals = [];
        foreach ((long valueCents, int count) in counts)
        {
            // Each pair is validated before merging, so one bad denomination rejects the whole
            // count.
            if (!CashDenominations.IsValid(valueCents))
                throw new PosException("CASH_COUNT_INVALID",
                    $"{Money.FromCents(valueCents)} no es un billete ni una moneda de euro.");
            if (count is < 0 or > MaxCount)
                throw new PosException("CASH_COUNT_INVALID",
                    $"Unidades de {Money.FromCents(valueCents)} fuera de rango (0 a {MaxCount}).");

            // Duplicate values are summed, so two lines of 3 and 2 for the same note give 5; the
            // merged total is not checked against MaxCount and can exceed it.
            totals[valueCents] = totals.GetValueOrDefault(valueCents) + count;
        }

        // Zero counts are dropped and lines sorted by value descending, so equal inputs always
        // produce the same line order and the same JSON.
        List<CashCountLine> lines = totals
            .Where(kv => kv.Value > 0)
            .OrderByDescending(kv => kv.Key)
            .Select(kv => new CashCountLine(kv.Key, kv.Value))
            .ToList();
        return new CashCount(lines);
    }

    /// <summary>Serialisiert als <c>{"v":1,"lines":[{"valueCents":…,"count":…}]}</c>.</summary>
    public string ToJson()
    {
        // Writing to a byte buffer and decoding once yields compact JSON with fixed property
        // order.
        ArrayBufferWriter<byte> buf = new();
        using (Utf8JsonWriter w = new(buf))
        {
            w.WriteStartObject();
            // The version field is written but FromJson never reads it.
            w.WriteNumber("v", 1);
            w.WriteStartArray("lines");
            foreach (CashCountLine line in Lines)
            {
                w.WriteStartObject();
                w.WriteNumber("valueCents", line.ValueCents);
                w.WriteNumber("count", line.Count);
                w.WriteEndObject();
            }
            w.WriteEndArray();
            w.WriteEndObject();
        }
        return Encoding.UTF8.GetString(buf.WrittenSpan);
    }

    /// <summary>
    /// Liest eine gespeicherte Zählung. Gibt <c>null</c> zurück bei leerem Text, ungültigem JSON,
    /// fehlendem <c>lines</c>-Array oder ungültigen Zeilen.
    /// </summary>
    public static CashCount? FromJson(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return null;
        try
        {
            using JsonDocument doc = JsonDocument.Parse(json);
            // A document without a "lines" array yields null rather than an empty count.
            if (!doc.RootElement.TryGetProperty("lines", out JsonElement lns)
                || lns.ValueKind != JsonValueKind.Array)
            {
                return null;
            }

            // Rows go back through From, so stored JSON gets the same denomination and range
            // checks and is re-sorted.
            return From(lns.EnumerateArray().Select(l => new KeyValuePair<long, int>(
                l.GetProperty("valueCents").GetInt64(),
                l.GetProperty("count").GetInt32())));
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException or KeyNotFoundException or FormatException or PosException)
        {
            // Malformed rows, wrong number types and failed validation all map to null, so callers
            // cannot tell the causes apart.
            return null;
        }
    }
}
