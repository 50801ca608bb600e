using System;

namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Response to remove-line: the updated account + which line removed.
/// </summary>
public sealed record RemoveLineResponse
{
    /// <summary>
    /// Replaces the client's copy of the order.
    /// </summary>
    public required OpenOrder Account { get; init; }
    /// <summary>
    /// With Duplicate set, the request was a repeat and Account still reflects the current order
    /// state.
    /// </summary>
    public bool Duplicate { get; init; }
    public required RemovedLine Removed { get; init; }
    public required DateTimeOffset ServerTime { get; init; }
}
