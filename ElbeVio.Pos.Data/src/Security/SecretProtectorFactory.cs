/*
 * Picks the strongest protector for the running system: Windows gets machine-scoped DPAPI, and any
 * other system falls back to the key-file protector meant for development.
 */
using System.Security.Cryptography;

namespace ElbeVio.Pos.Data.Security;

public static class SecretProtectorFactory
{
    /// <summary>
    /// Mejor protector disponible en este sistema operativo.
    /// </summary>
    public static ISecretProtector CreateDefault(string? devMasterKeyPath = null)
    {
        if (OperatingSystem.IsWindows())
        {
            return new DpapiSecretProtector(DataProtectionScope.LocalMachine);
        }

        // A null path means the master key lives in the user's default location.
        return new DevFileSecretProtector(devMasterKeyPath
            ?? DevFileSecretProtector.DefaultMasterKeyPath());
    }
}
