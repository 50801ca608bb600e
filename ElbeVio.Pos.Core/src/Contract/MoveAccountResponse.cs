using System;

namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Response to move-account: the updated destination account +
/// which source tab was merged/opened.
/// </summary>
public sealed record MoveAccountResponse
{
    public required OpenOrder Account { get; init; }
    /// <summary>
    /// False means the source tab was opened at the destination rather than merged into an existing
    /// account.
    /// </summary>
    public bool Merged { get; init; }
    /// <summary>
    /// Identifies the source tab that was moved.
    /// </summary>
    public required string FromOrderId { get; init; }
    public required DateTimeOffset ServerTime { get; init; }
}
