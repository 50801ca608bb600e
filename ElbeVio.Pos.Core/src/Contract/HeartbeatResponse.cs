using System.Text.Json.Serialization;

namespace ElbeVio.Pos.Core.Contract;

public sealed record HeartbeatResponse
{
    public DateTimeOffset ServerTime { get; init; }
    public string CatalogEtag { get; init; } = string.Empty;
    /// <summary>
    /// Defaults to an empty string, so a reply that lacks it still deserializes.
    /// </summary>
    public string MinAppVersion { get; init; } = string.Empty;
    public string? MinClientVersion { get; init; }
    public string? LatestClientVersion { get; init; }
    /// <summary>
    /// Defaults to an empty list, so a reply that omits commands still yields a non-null collection
    /// that can be enumerated.
    /// </summary>
    public IReadOnlyList<string> Commands { get; init; } = Array.Empty<string>();
    public TerminalResume Resume { get; init; }
}
