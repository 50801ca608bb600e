/*
 * Stores and reads operational log entries in the event_log table through Dapper on SQLite. The
 * public write opens its own connection and hands off to the internal static overload. Other
 * storage code can call that overload on its own connection and transaction, so the log row
 * commits or rolls back with their work. Levels are kept as upper-case text and mapped back on
 * read, and timestamps come from the injected clock as ISO text.
 */
using ElbeVio.Pos.Core;
using Dapper;
using Microsoft.Data.Sqlite;

namespace ElbeVio.Pos.Data.Storage;

/// <summary>
/// The operator-facing operational log (§35.2): device registration, sync outcomes,
/// store toggles, printer events, salvage, faults. Distinct from security activity (audited).
/// </summary>
public sealed class EventLog : IEventLog
{
    private readonly IPosDatabase _database;
    private readonly TimeProvider _clock;

    public EventLog(IPosDatabase database, TimeProvider clock)
    {
        _database = database;
        _clock = clock;
    }

    public async Task WriteAsync(EventLevel level, string kind, string message, string? dataJson = null,
        CancellationToken cancellationToken = default)
    {
        var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using (connection)
        {
            // A null transaction makes this insert stand alone on the freshly opened connection.
            await WriteAsync(connection, null, _clock, level, kind, message, dataJson, cancellationToken).ConfigureAwait(false);
        }
    }

    public async Task<IReadOnlyList<EventLogEntry>> ListRecentAsync(int limit = 200,
        CancellationToken cancellationToken = default)
    {
        var connection = await _database.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using (connection)
        {
            // `at` comes back raw (never the wall-time offset); parsed explicitly via PosTime.ParseIso.
            var rows = await connection.QueryAsync<(long id, string at, string level, string kind, string message, string? dataJson)>(
                new CommandDefinition(
                    "SELECT id, at, level, kind, message, data_json FROM event_log ORDER BY id DESC LIMIT @limit",
                    new { limit },
                    cancellationToken: cancellationToken)).ConfigureAwait(false);
            // Ordering by id descending returns the newest rows first: with 500 rows stored and
            // the default limit of 200, ids 500 down to 301 come back. ToList materialises the
            // rows before the connection is disposed.
            return rows.Select(r => new EventLogEntry(r.id, PosTime.ParseIso(r.at), ParseLevel(r.level), r.kind, r.message, r.dataJson)).ToList();
        }
    }

    /// <summary>Append an entry on an existing connection (and optional transaction) so callers can fold it atomically.</summary>
    internal static Task WriteAsync(SqliteConnection connection, SqliteTransaction? transaction, TimeProvider clock,
        EventLevel level, string kind, string message, string? dataJson = null, CancellationToken cancellationToken = default)
    {
        // The timestamp is read from the passed clock at call time, so each call folded into one
        // transaction gets its own time.
        return connection.ExecuteAsync(new CommandDefinition(
            "INSERT INTO event_log (at, level, kind, message, data_json) VALUES (@at, @level, @kind, @message, @dataJson)",
            new
            {
                at = PosTime.ToIso(PosTime.LocalNow(clock)),
                level = LevelText(level),
                kind,
                message,
                dataJson
            },
            transaction,
            cancellationToken: cancellationToken));
    }

    /// <summary>
    /// Any value other than Debug, Warn or Error, including Info or an undefined enum value, is
    /// stored as INFO.
    /// </summary>
    private static string LevelText(EventLevel level) => level switch
    {
        EventLevel.Debug => "DEBUG",
        EventLevel.Warn => "WARN",
        EventLevel.Error => "ERROR",
        _ => "INFO"
    };

    /// <summary>
    /// Text other than the three exact upper-case names, such as "warn", reads back as Info,
    /// mirroring the default in LevelText.
    /// </summary>
    private static EventLevel ParseLevel(string value) => value switch
    {
        "DEBUG" => EventLevel.Debug,
        "WARN" => EventLevel.Warn,
        "ERROR" => EventLevel.Error,
        _ => EventLevel.Info
    };
}
