using System.Globalization;
using ElbeVio.Pos.Core;

namespace ElbeVio.Pos.App.Services;

/// <summary>
/// Texto de apoyo de la interfaz: importes sin símbolo, tiempo transcurrido, horas y recuentos.
/// </summary>
public static class DisplayText
{
    private static readonly CultureInfo Spanish = CultureInfo.GetCultureInfo("es-ES");

    /// <summary>El número, sin el símbolo: la moneda ya va en el encabezado del caso.</summary>
    public static string Plain(long cents)
    {
        var s = Money.FromCents(cents).ToDisplayString();
        // Only a trailing " €" suffix is removed: 1234 cents turns into whatever ToDisplayString
        // gives without its last two characters, and any other format is returned unchanged.
        return s.EndsWith(" €", StringComparison.Ordinal) ? s[..^2] : s;
    }

    /// <summary>Lo que lleva de vida algo, relativo a un instante. Negativo, por un reloj torcido, es «ahora».</summary>
    public static string Elapsed(TimeSpan elapsed, bool withAgo = false)
    {
        // The cast truncates, so 59.9 seconds is "ahora" and 90 minutes becomes "1 h 30 min"; 120
        // minutes gives "2 h".
        var minutes = Math.Max(0, (int)elapsed.TotalMinutes);
        if (minutes == 0)
            return "ahora";

        var text = minutes < 60
            ? $"{minutes} min"
            : minutes % 60 == 0 ? $"{minutes / 60} h" : $"{minutes / 60} h {minutes % 60} min";
        return withAgo ? "hace " + text : text;
    }

    /// <summary>Hora de un instante, con su propio desfase.</summary>
    public static string Time(DateTimeOffset value) => value.ToString("HH:mm", Spanish);

    /// <summary>Hora en el huso del dispositivo, la única que ve el cajero.</summary>
    public static string LocalTime(DateTimeOffset value, TimeProvider clock)
    {
        ArgumentNullException.ThrowIfNull(clock);

        // The time is converted to the device's time zone taken from the injected clock, so tests
        // can fix the zone.
        return TimeZoneInfo.ConvertTime(value, clock.LocalTimeZone).ToString("HH:mm", Spanish);
    }

    /// <summary>El plural a mano: «1 raya», «3 rayas».</summary>
    public static string Count(int n, string singular, string plural) =>
        n == 1 ? $"1 {singular}" : string.Create(Spanish, $"{n} {plural}");
}
