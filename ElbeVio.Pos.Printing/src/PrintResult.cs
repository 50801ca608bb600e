namespace ElbeVio.Pos.Printing;

/// <see cref="PrintResult"/>
/// <remarks>
/// The transport's answer for one write, shaped so a UI can show the reason
/// verbatim instead of hiding it.
/// </remarks>
public sealed record PrintResult(bool Ok, string? Error = null);
