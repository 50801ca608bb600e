namespace ElbeVio.Pos.Data.Storage;

/// <summary>
/// Cache local de la respuesta de órdenes abiertas (PV1-25): el APK del
/// titular muestra las mesas ocupadas también sin red.
/// </summary>
public interface IOpenOrdersCache
{
    /// <summary>
    /// Returns null when nothing has been cached yet.
    /// </summary>
    Task<OpenOrdersCacheEntry?> GetAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// The server time marks how fresh the cached response is.
    /// </summary>
    Task SaveAsync(string json, DateTimeOffset serverTime, CancellationToken cancellationToken = default);
}
