using System.Security.Cryptography;

namespace ElbeVio.Pos.Data.Security;

/// <summary>
/// Guarda la clave de SQLCipher en disco protegida por un <see cref="ISecretProtector" />.
/// </summary>
public sealed class ProtectedFileDatabaseKeyProvider : IDatabaseKeyProvider
{
    private readonly ISecretProtector _protector;
    private readonly Lock _gate = new();
    private string? _cached;

    public ProtectedFileDatabaseKeyProvider(string keyFilePath, ISecretProtector protector)
    {
        _protector = protector;
        KeyFilePath = keyFilePath;
    }

    public string KeyFilePath { get; }

    public string GetOrCreateKeyHex()
    {
        using var _ = _gate.EnterScope();
        // The key is read or created once per instance under the lock, so concurrent callers get
        // the same hex string.
        if (_cached is not null)
        {
            return _cached;
        }

        byte[] key;
        if (File.Exists(KeyFilePath))
        {
            key = _protector.Unprotect(File.ReadAllBytes(KeyFilePath));
            // Anything other than 32 bytes after unprotecting is rejected rather than used as a
            // shorter key.
            if (key.Length != 32)
            {
                throw new CryptographicException("La clave de la base local no es valida.");
            }
        }
        else
        {
            key = RandomNumberGenerator.GetBytes(32);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(KeyFilePath))!);

            // Se escribe a un archivo temporal y se mueve para que un corte a mitad no deje
            // un archivo de clave a medias.
            var temporary = KeyFilePath + ".tmp";
            File.WriteAllBytes(temporary, _protector.Protect(key));
            if (!OperatingSystem.IsWindows())
            {
                // Outside Windows the temporary file is restricted to the owner before it takes
                // the final name.
                File.SetUnixFileMode(temporary, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            }

            // With overwrite false, an existing key file is never replaced; if another process
            // created it first, this throws instead of overwriting.
            File.Move(temporary, KeyFilePath, overwrite: false);
        }

        // Only the hex string is kept; the raw bytes are zeroed right after conversion.
        _cached = Convert.ToHexString(key);
        CryptographicOperations.ZeroMemory(key);
        return _cached;
    }
}

/// <summary>
/// Entrega una clave de SQLCipher ya calculada. Se usa cuando otra capa la obtiene por su
/// cuenta.
/// </summary>
public sealed class StaticDatabaseKeyProvider : IDatabaseKeyProvider
{
    private readonly string _keyHex;

    public StaticDatabaseKeyProvider(string keyHex)
    {
        _keyHex = keyHex;
    }

    public string GetOrCreateKeyHex() => _keyHex;
}
