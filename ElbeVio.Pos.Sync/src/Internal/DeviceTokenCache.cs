using System.Threading;
using System.Threading.Tasks;
using ElbeVio.Pos.Data.Storage;

namespace ElbeVio.Pos.Sync.Internal;

/// <summary>
/// Una sola lectura del secreto de vínculo para todas las peticiones de pedidos: sin caché, cada petición
/// vuelve a leer SQLite y el volumen de pedidos multiplica esas lecturas.
/// </summary>
public sealed class DeviceTokenCache
{
    private readonly IDeviceStore _store;
    private readonly Lock _lock;
    private string? _token;

    public DeviceTokenCache(IDeviceStore devices)
    {
        _store = devices;
        _lock = new Lock();
    }

    public async Task<string?> GetAsync(CancellationToken ct = default)
    {
        lock (_lock)
        {
            // A null token is not cached, so an unpaired device re-reads the store on each call
            // until a token exists.
            if (_token is not null)
            {
                return _token;
            }
        }

        // Read outside the lock; concurrent first callers may each hit the store, and the last
        // result wins.
        string? token = await _store.GetDeviceTokenAsync(ct).ConfigureAwait(false);

        lock (_lock)
        {
            _token = token;
        }

        return token;
    }

    /// <summary>Olvida la copia: la siguiente lectura vuelve al almacén.</summary>
    public void Invalidate()
    {
        lock (_lock)
        {
            _token = null;
        }
    }
}
