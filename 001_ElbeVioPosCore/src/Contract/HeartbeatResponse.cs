using System.Text.Json.Serialization;

namespace ElbeVio.Pos.Core.Contract;

public sealed record HeartbeatResponse
{
    public required DateTimeOffset ServerTime { get; init; }
    public required string CatalogEtag { get; init; }
    /// <summary>
    /// Marked required, so System.Text.Json rejects a reply that lacks it.
    /// </summary>
    public required string MinAppVersion { get; init; }
    public string? MinClientVersion { get; init; }
    public string? LatestClientVersion { get; init; }
    /// <summary>
    /// Defaults to an empty list, so a reply that omits commands still yields a non-null collection
    /// that can be enumerated.
    /// </summary>
    public IReadOnlyList<string> Commands { get; init; } = Array.Empty<string>();
    public TerminalResume Resume { get; init; }
}
