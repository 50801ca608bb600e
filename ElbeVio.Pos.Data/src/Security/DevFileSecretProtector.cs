using System.Security.Cryptography;
using System.Text;

namespace ElbeVio.Pos.Data.Security;

/// <summary>
/// Protege con AES-GCM leyendo una clave maestra de un archivo en disco.
/// </summary>
/// <remarks>
/// <b>No es seguro.</b> La clave maestra vive junto a lo que protege, asi que cifrar la base local
/// solo convierte una compra fisica del equipo en compra y lectura del archivo. Se conserva para
/// correr el POS en desarrollo sin DPAPI y para maquinas Linux hasta tener un gestor de secretos.
/// </remarks>
public sealed class DevFileSecretProtector : ISecretProtector
{
    private const byte FormatVersion = 1;
    private const int NonceSize = 12;
    private const int TagSize = 16;

    private readonly byte[] _key;

    public DevFileSecretProtector(string masterKeyPath)
    {
        ArgumentException.ThrowIfNullOrEmpty(masterKeyPath);

        MasterKeyPath = masterKeyPath;
        _key = LoadOrCreateKey(masterKeyPath);
    }

    public string MasterKeyPath { get; }

    public string Name => "dev-file";

    public bool IsDevelopmentOnly => true;

    public static string DefaultMasterKeyPath() =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            ".elbevio-pos-dev", "master.key");

    public byte[] Protect(ReadOnlySpan<byte> plaintext)
    {
        // Layout: 1 version byte, 12-byte nonce, 16-byte tag, then ciphertext. For a 32-byte key
        // that is 61 bytes.
        var result = new byte[1 + NonceSize + TagSize + plaintext.Length];
        result[0] = FormatVersion;
        var nonce = result.AsSpan(1, NonceSize);
        // A fresh random nonce on every call keeps two protections of the same plaintext from
        // reusing a nonce under one key.
        RandomNumberGenerator.Fill(nonce);

        using var aes = new AesGcm(_key, TagSize);
        aes.Encrypt(nonce, plaintext, result.AsSpan(1 + NonceSize + TagSize),
            result.AsSpan(1 + NonceSize, TagSize));
        return result;
    }

    public byte[] Unprotect(ReadOnlySpan<byte> protectedData)
    {
        // The minimum is 29 bytes (1 + 12 + 16), which is an empty plaintext; anything shorter or
        // with another version byte is rejected.
        if (protectedData.Length < 1 + NonceSize + TagSize || protectedData[0] != FormatVersion)
        {
            throw new CryptographicException("Secreto protegido con un formato desconocido.");
        }

        var plaintext = new byte[protectedData.Length - 1 - NonceSize - TagSize];
        using var aes = new AesGcm(_key, TagSize);
        // Decrypt checks the tag, so altered data or a different master key throws instead of
        // returning garbage.
        aes.Decrypt(protectedData.Slice(1, NonceSize), protectedData.Slice(1 + NonceSize + TagSize),
            protectedData.Slice(1 + NonceSize, TagSize), plaintext);
        return plaintext;
    }

    private static byte[] LoadOrCreateKey(string path)
    {
        if (File.Exists(path))
        {
            var existing = File.ReadAllBytes(path);
            // A master key of the wrong size fails here, before AesGcm would reject it later.
            if (existing.Length != 32)
            {
                throw new CryptographicException($"La clave de desarrollo {path} no tiene 32 bytes.");
            }

            return existing;
        }

        var directory = Path.GetDirectoryName(path)!;
        Directory.CreateDirectory(directory);
        if (!OperatingSystem.IsWindows())
        {
            // En Unix el archivo nace legible para todos: se cierra la carpeta antes de escribir.
            File.SetUnixFileMode(directory, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        }

        var key = RandomNumberGenerator.GetBytes(32);
        try
        {
            var options = new FileStreamOptions
            {
                Mode = FileMode.CreateNew,
                Access = FileAccess.Write
            };
            if (!OperatingSystem.IsWindows())
            {
                // On Unix the file is created with owner-only rights from the start, not narrowed
                // afterwards.
                options.UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite;
            }

            using var stream = new FileStream(path, options);
            stream.Write(key);
            // The key is forced to disk before it is returned, so data it protects is never
            // written while the key itself is only in cache.
            stream.Flush(flushToDisk: true);
            return key;
        }
        catch (IOException) when (File.Exists(path))
        {
            // Otro proceso ganó la carrera de creación: se usa la clave que quedó escrita.
            return File.ReadAllBytes(path);
        }
    }
}
