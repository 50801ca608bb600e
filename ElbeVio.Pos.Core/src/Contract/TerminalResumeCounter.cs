namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Per-series counter resume entry. Snapshot of
/// <c>terminal_series_counters.last_sequence</c> for one
/// <c>(series, fiscal_year)</c> tuple. Series + fiscal_year are echoed so the
/// receiver can route to the correct local counter without relying on array
/// ordering.
/// </summary>
public sealed record TerminalResumeCounter
{
    public required string Series { get; init; }
    public required int FiscalYear { get; init; }
    /// <summary>
    /// Last sequence already used for this series and fiscal year; the next local invoice continues
    /// after it.
    /// </summary>
    public required int LastSequence { get; init; }
}
