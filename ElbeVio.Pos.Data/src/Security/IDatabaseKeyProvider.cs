/*
 * Supplies the database key as a hex string, creating it when none exists.
 */
namespace ElbeVio.Pos.Data.Security;

public interface IDatabaseKeyProvider
{
    string GetOrCreateKeyHex();
}
