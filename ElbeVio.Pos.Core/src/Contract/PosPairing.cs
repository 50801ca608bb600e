/*
 * Pairing contract: a request joins a code with device details, and TerminalSeries holds three
 * required series strings.
 */
namespace ElbeVio.Pos.Core.Contract;

public sealed record PairRequest
{
    public required string PairingCode { get; init; }

    public required DeviceInfo Device { get; init; }
}

public sealed record TerminalSeries
{
    public required string Simplified { get; init; }

    public required string Complete { get; init; }

    public required string Rectifying { get; init; }
}
