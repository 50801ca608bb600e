namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Bootstrap/resume snapshot returned by the API alongside <see cref="PairResponse"/>.
/// Carries the terminal's current <c>terminal_series_counters</c> and
/// <c>terminal_chain_heads</c> state so a freshly paired terminal — or a
/// returning one whose local SQLite has been wiped — can resume Verifactu
/// chains without breaking continuity. Values are copied verbatim into
/// local storage and never regenerated locally.
/// </summary>
public sealed record TerminalResume
{
    /// <summary>
    /// All <c>(series, fiscal_year)</c> counters for the paired terminal.
    /// </summary>
    public IReadOnlyList<TerminalResumeCounter> Counters { get; init; } = Array.Empty<TerminalResumeCounter>();

    /// <summary>
    /// Last chain head for the paired terminal, including the original
    /// invoice number/date and timestamp of that head.
    /// </summary>
    public TerminalResumeChain? Chain { get; init; }
}
