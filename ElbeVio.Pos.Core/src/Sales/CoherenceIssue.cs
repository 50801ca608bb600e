using System.Text.Json;
using System.Text.Json.Serialization;

namespace ElbeVio.Pos.Core.Sales;

/// <summary>One input-coherence problem. <c>Path</c> locates the offending field; empty or null for a
/// record-level problem with no single field.</summary>
public sealed record CoherenceIssue(string? Path, string Message)
{
    /// <summary>
    /// A null or empty path yields the bare message, so record-level problems print without a
    /// leading separator.
    /// </summary>
    public override string ToString() =>
        string.IsNullOrEmpty(Path) ? Message : $"{Path}: {Message}";
}
