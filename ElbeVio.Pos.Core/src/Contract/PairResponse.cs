/*
 * Immutable pairing result bundling device credentials, terminal and restaurant records, and
 * server time.
 */
namespace ElbeVio.Pos.Core.Contract;

public sealed record PairResponse
{
    public required string DeviceId { get; init; }
    public required string DeviceToken { get; init; }
    public required PosTerminal Terminal { get; init; }
    public required PairRestaurant Restaurant { get; init; }
    public required DateTimeOffset ServerTime { get; init; }
    /// <summary>
    /// Null when the response carries no counter or chain snapshot.
    /// </summary>
    public TerminalResume? Resume { get; init; }
}
