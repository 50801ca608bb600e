namespace ElbeVio.Pos.App.Services.Updates;

/// <summary>
/// Inmutable view of the update state. The UI binds directly to this, so a snapshot
/// is always a complete, consistent picture — partial writes are impossible.
/// </summary>
public sealed record UpdateSnapshot(
    UpdatePhase Phase,
    string? AvailableVersion,
    string? NotesMarkdown,
    int Progress,
    string? Message,
    DateTimeOffset? LastCheckedAt,
    bool ApplyAtCashClose,
    UpdateFeed? Feed)
{
    /// <summary>Initial snapshot: nothing known yet, idle, no feed configured.</summary>
    public static UpdateSnapshot Initial { get; } = new(
        UpdatePhase.Idle,
        null,
        null,
        0,
        null,
        null,
        false,
        null);
}

/// <summary>Where the update cycle stands.</summary>
public enum UpdatePhase
{
    Idle,
    Unavailable,
    Checking,
    UpToDate,
    Downloading,
    Ready,
    Failed,
}
