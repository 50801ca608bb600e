/*
 * Init-only database settings: a required path, encryption on by default, and a 15000 ms
 * (15-second) busy timeout.
 */
namespace ElbeVio.Pos.Data.Storage;

public sealed class PosDatabaseOptions
{
    public required string DatabasePath { get; init; }
    public bool Encrypted { get; init; } = true;
    public int BusyTimeoutMs { get; init; } = 15000;
}
