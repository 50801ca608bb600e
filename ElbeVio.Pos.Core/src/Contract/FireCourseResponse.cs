using System;

namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Response to fire-course: the updated account + how many lines were queued.
/// </summary>
public sealed record FireCourseResponse
{
    public required OpenOrder Account { get; init; }
    /// <summary>
    /// Course number that was fired.
    /// </summary>
    public int Course { get; init; }
    /// <summary>
    /// Can be zero when no lines were queued.
    /// </summary>
    public int FiredLines { get; init; }
    public required DateTimeOffset ServerTime { get; init; }
}
