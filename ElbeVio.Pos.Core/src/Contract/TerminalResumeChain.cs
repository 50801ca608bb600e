namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Verifactu chain head snapshot. Mirrors
/// <c>terminal_chain_heads</c> body content for bootstrap/resume. Values are
/// copied verbatim into local storage on first pair — they are never
/// regenerated locally.
/// </summary>
public sealed record TerminalResumeChain
{
    /// <summary>
    /// Long sequence and string fields are copied as sent, never reparsed or regenerated, so the
    /// chain continues exactly.
    /// </summary>
    public required long LastChainSequence { get; init; }
    public required string LastHash { get; init; }
    public required string LastInvoiceNumber { get; init; }
    public required string LastInvoiceDate { get; init; }
    public required string LastGeneratedAt { get; init; }
}
