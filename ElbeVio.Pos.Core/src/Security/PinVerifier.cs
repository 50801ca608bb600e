using BCrypt.Net;

namespace ElbeVio.Pos.Core.Security;

/// <summary>
/// Verificación de PIN compatible con los hashes bcrypt (4-6 dígitos).
/// BCrypt.Net-Next interpreta el prefijo de versión ($2a$/$2b$), de modo que
/// un hash de bcryptjs se verifica igual que uno de BCrypt.Net.BCrypt.HashPassword.
/// </summary>
public static class PinVerifier
{
    public static bool Verify(string pin, string pinHash)
    {
        // Empty input fails before bcrypt is ever called; no exception reaches the caller.
        if (string.IsNullOrEmpty(pin) || string.IsNullOrEmpty(pinHash)) return false;
        try
        {
            return BCrypt.Net.BCrypt.Verify(pin, pinHash);
        }
        catch (SaltParseException)
        {
            return false; // hash mal formado: el PIN no puede coincidir
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    /// <summary>PIN de 4-6 dígitos.</summary>
    public static bool IsValidPinFormat(string pin) =>
        pin is { Length: >= 4 and <= 6 } && pin.All(c => c is >= '0' and <= '9');
}
