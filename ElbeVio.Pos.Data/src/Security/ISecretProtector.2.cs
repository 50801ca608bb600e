/*
 * Wraps and unwraps byte payloads, and exposes a Name and a development-only flag.
 */
namespace ElbeVio.Pos.Data.Security;

public interface ISecretProtector
{
    string Name { get; }
    bool IsDevelopmentOnly { get; }
    byte[] Protect(ReadOnlySpan<byte> plaintext);
    byte[] Unprotect(ReadOnlySpan<byte> protectedData);
}
