namespace ElbeVio.Pos.Data.Storage;

/// <summary>One row of the operator-facing operational log (§35.2) — DTO returned to the desktop event feed.</summary>
public sealed record EventLogEntry(long Id, DateTimeOffset At, EventLevel Level, string Kind, string Message, string? DataJson);
