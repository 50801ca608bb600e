using System.Globalization;

namespace ElbeVio.Pos.Core;

/// <summary>
/// Hora local del TPV y su texto ISO 8601 con el desfase: "2026-05-01T12:00:00.000+02:00". El texto
/// empieza por la fecha local, así que se puede comparar por días.
/// </summary>
public static class PosTime
{
    private const string IsoFormat = "yyyy-MM-dd'T'HH:mm:ss.fffzzz";

    public static DateTimeOffset LocalNow(TimeProvider clock) => clock.GetLocalNow();

    public static string ToIso(DateTimeOffset value) => value.ToString(IsoFormat, CultureInfo.InvariantCulture);

    /// <summary>Lee un texto ISO 8601; lanza <see cref="FormatException"/> si no lo es.</summary>
    public static DateTimeOffset ParseIso(string value) =>
        DateTimeOffset.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces);

    public static bool TryParseIso(string? value, out DateTimeOffset result) =>
        DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out result);

    public static DateTimeOffset TruncateToSeconds(DateTimeOffset value) =>
        new(value.Ticks - value.Ticks % TimeSpan.TicksPerSecond, value.Offset);
}
