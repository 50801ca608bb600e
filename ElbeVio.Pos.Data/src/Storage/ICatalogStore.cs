/*
 * Reads a CatalogSnapshot and saves the catalog as JSON together with its etag.
 */
namespace ElbeVio.Pos.Data.Storage;

public interface ICatalogStore
{
    Task<CatalogSnapshot> GetAsync(CancellationToken cancellationToken = default);
    Task SaveAsync(string etag, string json, CancellationToken cancellationToken = default);
}
