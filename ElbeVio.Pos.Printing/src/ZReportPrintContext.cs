using System.Text.Json;
using ElbeVio.Pos.Core.Cash;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Data.Cash;

namespace ElbeVio.Pos.Printing;

/// <summary>
/// Cash-session details for a printed Z report, read either from the session row or from the
/// <c>Extra</c> bag of a <see cref="ZReport"/>. Stored timestamps, users and counts are used as
/// they are, never recomputed, so a reprinted Z shows the same figures.
/// </summary>
public sealed record ZReportPrintContext
{
    /// <summary><c>cash_session.cash_session_id</c>.</summary>
    public string? CashSessionId { get; init; }

    /// <summary><c>cash_session.opened_at</c>.</summary>
    public DateTimeOffset? OpenedAt { get; init; }

    /// <summary><c>cash_session.closed_at</c>.</summary>
    public DateTimeOffset? ClosedAt { get; init; }

    /// <summary>
    /// Taken from the session's OpenedBy, or from the bag's openedBy key, without any lookup.
    /// </summary>
    public string? OpenedByUserId { get; init; }

    public string? ClosedByUserId { get; init; }

    /// <summary>What the clerk physically counted (<c>cash_session.counted_cents</c>).</summary>
    public long? CountedCents { get; init; }

    /// <summary>
    /// <see langword="true"/> while the session is still open; <see langword="false"/> is a captured Z.
    /// </summary>
    public bool IsPreview { get; init; }

    /// <summary>Reprint-as-copy marker.</summary>
    public bool Copy { get; init; }

    /// <summary>Denomination breakdown of the closing count.</summary>
    public CashCount? ClosingCount { get; init; }

    /// <summary>The operator's free-text close note, when one was typed.</summary>
    public string? Notes { get; init; }

    /// <summary>
    /// Context built from a session row: open rows preview, closed rows print.
    /// </summary>
    /// <param name="session">The cash session row.</param>
    /// <param name="copy">Mark as a reprint.</param>
    public static ZReportPrintContext FromSession(CashSessionRecord session, bool copy = false)
    {
        ArgumentNullException.ThrowIfNull(session);
        // IsPreview mirrors IsOpen, so an open session prints as a preview and a closed one as the
        // captured Z.
        return new ZReportPrintContext
        {
            CashSessionId = session.CashSessionId,
            OpenedAt = session.OpenedAt,
            ClosedAt = session.ClosedAt,
            OpenedByUserId = session.OpenedBy,
            ClosedByUserId = session.ClosedBy,
            CountedCents = session.CountedCents,
            IsPreview = session.IsOpen,
            Copy = copy,
            ClosingCount = session.ClosingCount,
            Notes = session.ClosingNotes,
        };
    }

    /// <summary>
    /// Best-effort read of the camelCase keys in the report's extra bag (cashSessionId, openedAt,
    /// closedAt, openedBy, closedBy, countedCents). Missing or mistyped keys stay
    /// <see langword="null"/>.
    /// </summary>
    /// <param name="z">The Z report carrier.</param>
    public static ZReportPrintContext FromExtra(ZReport z)
    {
        ArgumentNullException.ThrowIfNull(z);
        var extra = z.Extra;
        // A missing or empty bag gives an all-null context. IsPreview and Copy stay false, so it
        // reads as a captured Z and not a reprint.
        if (extra is null || extra.Count == 0) return new ZReportPrintContext();

        // Only session identity, times, users and the counted total come from the bag.
        // ClosingCount and Notes always stay null, and IsPreview and Copy keep their defaults.
        return new ZReportPrintContext
        {
            CashSessionId = Text(extra, "cashSessionId"),
            OpenedAt = Timestamp(extra, "openedAt"),
            ClosedAt = Timestamp(extra, "closedAt"),
            OpenedByUserId = Text(extra, "openedBy"),
            ClosedByUserId = Text(extra, "closedBy"),
            CountedCents = extra.TryGetValue("countedCents", out var number)
                && number.ValueKind == JsonValueKind.Number
                && number.TryGetInt64(out var cents) ? cents : null,
        };
    }

    /// <summary>
    /// Only JSON strings count. A number, null, object or array under the key yields null instead
    /// of throwing.
    /// </summary>
    internal static string? Text(Dictionary<string, JsonElement> extra, string key)
        => extra.TryGetValue(key, out var value) && value.ValueKind == JsonValueKind.String
            ? value.GetString()
            : null;

    /// <summary>
    /// The text is parsed with the invariant culture. Text that does not parse gives null. Text
    /// with no offset is read in the local time zone, because DateTimeStyles.None does that.
    /// </summary>
    internal static DateTimeOffset? Timestamp(Dictionary<string, JsonElement> extra, string key)
        => Text(extra, key) is { } text
            && DateTimeOffset.TryParse(text, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out var value)
            ? value
            : null;
}
