/*
 * Hands out SqliteConnection instances for the database at DatabasePath and reports whether that
 * database is encrypted.
 */
using Microsoft.Data.Sqlite;
namespace ElbeVio.Pos.Data.Storage;

public interface IPosDatabase
{
    string DatabasePath { get; }
    bool IsEncrypted { get; }
    Task<SqliteConnection> OpenAsync(CancellationToken cancellationToken = default);
}
