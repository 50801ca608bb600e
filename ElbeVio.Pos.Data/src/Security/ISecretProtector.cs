namespace ElbeVio.Pos.Data.Security;

/// <summary>
/// Cifra datos sensibles (la clave de SQLCipher) antes de que toquen el disco.
/// </summary>
/// <remarks>
/// La proteccion mas fuerte disponible es DPAPI (<see cref="DpapiSecretProtector" />), ligada
/// a Windows. <see cref="DevFileSecretProtector" /> es lo que queda cuando no hay
/// nada mejor: solo sirve para desarrollo y en equipos Linux/Mac hasta contar con un gestor de
/// secretos real.
/// </remarks>
public interface ISecretProtector
{
    /// <summary>Nombre estable del protector.</summary>
    string Name { get; }

    /// <summary>True si este protector no ofrece una proteccion real y debe avisarse al operador.</summary>
    bool IsDevelopmentOnly { get; }

    /// <summary>
    /// The output of Protect must be accepted by Unprotect of the same protector; the formats of
    /// different protectors are not interchangeable.
    /// </summary>
    byte[] Protect(ReadOnlySpan<byte> plaintext);

    /// <summary>
    /// Implementations may throw CryptographicException when the data is not in their format or
    /// fails to decrypt.
    /// </summary>
    byte[] Unprotect(ReadOnlySpan<byte> protectedData);
}
