/*
 * Immutable terminal description: all six properties must be set at construction, and two
 * instances are equal when every property is equal.
 */
namespace ElbeVio.Pos.Core.Contract;

/// <summary>Terminal self-identification.</summary>
public record PosTerminal
{
    public required string Id { get; init; }
    public required string Name { get; init; }
    public required string Kind { get; init; }
    public required string SeriesCode { get; init; }
    public required string InstallationNumber { get; init; }
    public required TerminalSeries Series { get; init; }
}
