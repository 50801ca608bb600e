using System.Runtime.Versioning;
using System.Security.Cryptography;

namespace ElbeVio.Pos.Data.Security;

/// <summary>
/// Protege con DPAPI de Windows. El dato solo se descifra en el mismo equipo y, con el ambito
/// de usuario, solo para la cuenta que entro a Windows. Si esa cuenta se borra, el dato se
/// pierde para siempre: es a proposito, no un bug.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class DpapiSecretProtector : ISecretProtector
{
    // Entropia fija del sistema. No protege ante un atacante con la cuenta abierta, solo impide
    // que otro programa de esa misma cuenta reutilice el secreto sin saber que es nuestro.
    private static readonly byte[] Entropy = "ElbeVio.Pos/secret/v1"u8.ToArray();

    private readonly DataProtectionScope _scope;

    /// <summary>
    /// LocalMachine is the default, so any account on this machine can unprotect; CurrentUser binds
    /// the data to one account.
    /// </summary>
    public DpapiSecretProtector(DataProtectionScope scope = DataProtectionScope.LocalMachine)
    {
        _scope = scope;
    }

    /// <summary>
    /// The name depends on the scope, since data protected under one scope does not unprotect under
    /// the other.
    /// </summary>
    public string Name => _scope == DataProtectionScope.LocalMachine ? "dpapi-localmachine" : "dpapi-currentuser";

    public bool IsDevelopmentOnly => false;

    /// <summary>
    /// The entropy must be the same on both calls; changing it makes every key protected earlier
    /// unreadable.
    /// </summary>
    public byte[] Protect(ReadOnlySpan<byte> plaintext) =>
        ProtectedData.Protect(plaintext.ToArray(), Entropy, _scope);

    public byte[] Unprotect(ReadOnlySpan<byte> protectedData) =>
        ProtectedData.Unprotect(protectedData.ToArray(), Entropy, _scope);
}
