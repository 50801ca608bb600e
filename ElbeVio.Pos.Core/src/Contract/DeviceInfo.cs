/*
 * Required descriptive fields that identify a device; it is sent inside a pairing request.
 */
namespace ElbeVio.Pos.Core.Contract;

public sealed record DeviceInfo
{
    public required string Name { get; init; }

    public required string Os { get; init; }

    public required string AppVersion { get; init; }

    public required string MachineId { get; init; }
}
