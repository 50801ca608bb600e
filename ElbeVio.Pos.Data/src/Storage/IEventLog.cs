/*
 * Writes leveled event entries with a kind, a message and optional JSON data, and lists recent
 * entries, 200 by default.
 */
namespace ElbeVio.Pos.Data.Storage;

public enum EventLevel
{
    Debug = 0,
    Info = 1,
    Warn = 2,
    Error = 3
}

public interface IEventLog
{
    Task WriteAsync(EventLevel level, string kind, string message, string? dataJson = null, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<EventLogEntry>> ListRecentAsync(int limit = 200, CancellationToken cancellationToken = default);
}
