namespace ElbeVio.Pos.App.Services;

/// <summary>
/// What time it is at the register — the local day of the week and the minute of that day. What
/// a dated schedule (an offer on a Tuesday evening, an item that is only on the menu at breakfast)
/// is measured against.
/// </summary>
public readonly record struct LocalClock(int Day, int Minutes)
{
    /// <summary>
    /// The register's "now". Converted to its timezone when it has one the host can name,
    /// otherwise the machine's local time. Falls back rather than throwing: a till with a wrong
    /// clock is a till that should still ring something up.
    /// </summary>
    public static LocalClock For(TimeProvider clock, string timezone)
    {
        ArgumentNullException.ThrowIfNull(clock);
        var now = clock.GetUtcNow();
        // The machine's local time is kept when the timezone is blank or unknown on this host.
        var local = now.ToLocalTime();
        if (!string.IsNullOrWhiteSpace(timezone))
        {
            try
            {
                // The instant stays the same; only the wall-clock day and time move into that
                // zone.
                local = TimeZoneInfo.ConvertTime(now, TimeZoneInfo.FindSystemTimeZoneById(timezone));
            }
            catch (Exception ex) when (ex is TimeZoneNotFoundException or InvalidTimeZoneException)
            {
                // No such zone on this host — the machine's own clock is the fallback.
            }
        }
        // DayOfWeek counts from Sunday = 0 to Saturday = 6. Minutes run 0–1439, so 14:35 gives
        // 875.
        return new LocalClock((int)local.DayOfWeek, local.Hour * 60 + local.Minute);
    }
}
