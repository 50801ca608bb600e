using System.Runtime.CompilerServices;
using System.Text;

namespace ElbeVio.Pos.Sync.Http;

/// <summary>
/// One dispatched frame. Name is "message" when the stream sent no event field. Data holds the
/// joined data lines and is empty when only an event field arrived.
/// </summary>
public sealed record SseEvent(string Name, string Data);

/// <summary>
/// Stateless parser. All per-event state lives inside one enumeration, so concurrent readers on
/// different streams don't interfere.
/// </summary>
public static class SseReader
{
    /// <summary>
    /// Reads a Server-Sent-Events body into discrete (event, data) frames. Kept free of any
    /// Presentation/WPF dependency so the sync engine and app share one protocol implementation.
    /// Per the SSE spec, "data:" lines accumulate into one event (joined with '\n') until a blank
    /// line dispatches it. ":" lines are comments (e.g. ":connected", ":ping"); "id:" / "retry:"
    /// are accepted but unused.
    /// </summary>
    public static async IAsyncEnumerable<SseEvent> ReadEventsAsync(
        Stream stream,
        [EnumeratorCancellation] CancellationToken ct = default)
    {
        // The stream is always decoded as UTF-8, and a BOM is not sniffed. leaveOpen keeps the
        // caller's stream, and the response that owns it, open after enumeration ends; disposing
        // them stays with the caller.
        using var reader = new StreamReader(stream, Encoding.UTF8, detectEncodingFromByteOrderMarks: false, bufferSize: 4096, leaveOpen: true);

        // These three hold the event being built. They are cleared together on every blank line so
        // fields never leak into the next event.
        string? currentEvent = null;
        var data = new StringBuilder();
        var hasData = false;

        while (true)
        {
            // Cancellation goes through ct. A cancelled read throws instead of yielding a partial
            // event.
            var line = await reader.ReadLineAsync(ct).ConfigureAwait(false);
            // At end of stream, an event without its terminating blank line is dropped rather than
            // dispatched.
            if (line is null)
            {
                yield break; // connection closed
            }

            // A blank line with neither data nor an event name yields nothing, so runs of blank
            // lines are harmless.
            if (line.Length == 0)
            {
                // Dispatch whatever's accumulated.
                if (hasData || currentEvent is not null)
                {
                    yield return new SseEvent(currentEvent ?? "message", data.ToString());
                }
                currentEvent = null;
                data.Clear();
                hasData = false;
                continue;
            }

            // Comment lines never touch the pending event. A keep-alive between two data lines
            // leaves them joined.
            if (line[0] == ':')
            {
                // Comment (":connected", ":ping").
                continue;
            }

            // Only the first colon splits field from value. "data: a:b" gives field "data" and
            // value "a:b".
            var colon = line.IndexOf(':', StringComparison.Ordinal);
            // A line with no colon is a bare field name with an empty value. A lone "data" line
            // therefore appends an empty line.
            var field = colon < 0 ? line : line[..colon];
            var value = colon < 0 ? string.Empty : line[(colon + 1)..];
            if (value.Length > 0 && value[0] == ' ')
            {
                value = value[1..]; // strip at most one leading space per the spec
            }

            // Field names match case-sensitively. "Data:" or "EVENT:" fall through as unknown.
            switch (field)
            {
                case "event":
                    // A repeated event line overwrites the name, so the last one before the blank
                    // line wins.
                    currentEvent = value;
                    break;
                case "data":
                    // A newline goes only between data lines, never after the last. "data: a" then
                    // "data:b" yields Data "a\nb".
                    if (hasData)
                    {
                        data.Append('\n');
                    }
                    data.Append(value);
                    hasData = true;
                    break;
                // id / retry / unknown fields: ignored.
            }
        }
    }
}
