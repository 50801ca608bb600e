/*
 * Holds the paired device state: it reads the DeviceRecord and the device token, stores a
 * PairResponse, and records a revocation at a given time.
 */
using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Data.Storage;

public interface IDeviceStore
{
    Task<DeviceRecord> GetAsync(CancellationToken cancellationToken = default);
    Task<string?> GetDeviceTokenAsync(CancellationToken cancellationToken = default);
    Task SavePairingAsync(PairResponse pairing, CancellationToken cancellationToken = default);
    Task MarkRevokedAsync(DateTimeOffset at, CancellationToken cancellationToken = default);
}
