/*
 * Immutable description of a paired terminal; every property must be set at initialization,
 * including the nested TerminalSeries value.
 */
namespace ElbeVio.Pos.Core.Contract;

public sealed record PosTerminal
{
    public required string Id { get; init; }
    public required string Name { get; init; }
    public required string Kind { get; init; }
    public required string SeriesCode { get; init; }
    public required string InstallationNumber { get; init; }
    public required TerminalSeries Series { get; init; }
}
