using System.Text.Json;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Data.Storage;
using ElbeVio.Pos.Sync.Http;
using Microsoft.Extensions.Logging;

namespace ElbeVio.Pos.Sync.Services;

/// <summary>
/// Stock de sala: la lista de ingredientes bajo minimo y el stock restante de los platos que el
/// servidor controla. Se guarda en local (<see cref="IStockCacheStore"/>) para pintarlo sin red y
/// se refresca con ETag; los pedidos, el catalogo y la reconexion piden un refresco agrupado.
/// </summary>
public sealed partial class StockService : IStockService, IDisposable
{
    private readonly IPosApiClient _api;
    private readonly IStockCacheStore _store;
    private readonly SyncState _state;
    private readonly ServerOrdersService _orders;
    private readonly CatalogService _catalog;
    private readonly PosSyncOptions _options;
    private readonly TimeProvider _clock;
    private readonly ILogger<StockService> _logger;

    /// <summary>One pull at a time; a pass that finds it taken is skipped.</summary>
    private readonly SemaphoreSlim _refreshGate = new(1, 1);
    private readonly Lock _lock = new();
    private StockView _current = StockView.Empty;
    /// <summary>1 while a debounced refresh is queued and not yet started.</summary>
    private int _refreshQueued;

    internal StockService(IPosApiClient api, IStockCacheStore store, SyncState state,
        ServerOrdersService orders, CatalogService catalog, PosSyncOptions options,
        TimeProvider clock, ILogger<StockService> logger)
    {
        _api = api;
        _store = store;
        _state = state;
        _orders = orders;
        _catalog = catalog;
        _options = options;
        _clock = clock;
        _logger = logger;

        // Sales, a new catalog and a reconnection can each move the stock: one grouped refresh.
        _orders.OrdersChanged += OnStockMayHaveChanged;
        _catalog.CatalogChanged += OnStockMayHaveChanged;
        _state.CameOnline += OnStockMayHaveChanged;
    }

    public StockView Current { get { lock (_lock) return _current; } }

    /// <summary>The product stock was read within <see cref="PosSyncOptions.StockFreshFor"/>.</summary>
    public bool IsProductStockFresh =>
        Current.ProductsFetchedAt is { } at && _clock.GetUtcNow() - at <= _options.StockFreshFor;

    public event EventHandler? Changed;

    public async Task LoadLocalAsync(CancellationToken ct = default)
    {
        var products = await _store.GetAsync(StockCacheKinds.Products, ct).ConfigureAwait(false);
        var lowStock = await _store.GetAsync(StockCacheKinds.LowStock, ct).ConfigureAwait(false);
        var view = StockView.Empty;
        // An unreadable cache row is skipped; the next pull replaces it.
        if (TryParse<ProductStockResponse>(products) is { } p)
            view = view with { Products = ToMap(p), ProductsFetchedAt = products!.FetchedAt };
        if (TryParse<LowStockResponse>(lowStock) is { } l)
            view = view with { LowStock = l.Ingredients, LowStockFetchedAt = lowStock!.FetchedAt };
        Publish(_ => view);
    }

    public async Task RefreshAsync(CancellationToken ct = default)
    {
        if (!await _refreshGate.WaitAsync(0, ct).ConfigureAwait(false)) return;
        try
        {
            var low = await _api.GetLowStockAsync(ct).ConfigureAwait(false);
            await _store.SaveAsync(StockCacheKinds.LowStock, string.Empty, PosJson.Serialize(low), low.ServerTime, ct).ConfigureAwait(false);
            var lowAt = _clock.GetUtcNow();
            Publish(v => v with { LowStock = low.Ingredients, LowStockFetchedAt = lowAt });

            var cached = await _store.GetAsync(StockCacheKinds.Products, ct).ConfigureAwait(false);
            var stock = await _api.GetProductStockAsync(cached?.ETag, ct).ConfigureAwait(false);
            var at = _clock.GetUtcNow();
            if (stock.NotModified)
            {
                // 304: the cached body still holds; only its time moves on.
                await _store.TouchAsync(StockCacheKinds.Products, low.ServerTime, ct).ConfigureAwait(false);
                Publish(v => v with { ProductsFetchedAt = at });
                return;
            }

            await _store.SaveAsync(StockCacheKinds.Products, stock.ETag ?? string.Empty, stock.Json!, stock.Stock!.ServerTime, ct).ConfigureAwait(false);
            Publish(v => v with { Products = ToMap(stock.Stock), ProductsFetchedAt = at });
        }
        finally
        {
            _refreshGate.Release();
        }
    }

    public void RequestRefresh()
    {
        // Only the first request of a burst schedules a pull, after StockRefreshDebounce.
        if (Interlocked.Exchange(ref _refreshQueued, 1) == 1) return;
        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(_options.StockRefreshDebounce, _clock).ConfigureAwait(false);
                Interlocked.Exchange(ref _refreshQueued, 0);
                if (_state.CanTalkToServer) await RefreshAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Interlocked.Exchange(ref _refreshQueued, 0);
                LogRefreshFailed(_logger, ex.Message);
            }
        });
    }

    public void Dispose()
    {
        _orders.OrdersChanged -= OnStockMayHaveChanged;
        _catalog.CatalogChanged -= OnStockMayHaveChanged;
        _state.CameOnline -= OnStockMayHaveChanged;
        _refreshGate.Dispose();
    }

    private void OnStockMayHaveChanged(object? sender, EventArgs e) => RequestRefresh();

    private void Publish(Func<StockView, StockView> change)
    {
        lock (_lock) _current = change(_current);
        try { Changed?.Invoke(this, EventArgs.Empty); }
        catch (Exception ex) { LogSubscriberFailed(_logger, ex); }
    }

    private T? TryParse<T>(StockCacheEntry? entry) where T : class
    {
        if (entry is null) return null;
        try { return PosJson.Deserialize<T>(entry.Json); }
        catch (JsonException ex) { LogCacheUnreadable(_logger, entry.Kind, ex.Message); return null; }
    }

    private static Dictionary<string, ProductStock> ToMap(ProductStockResponse stock)
    {
        var map = new Dictionary<string, ProductStock>(StringComparer.Ordinal);
        foreach (var p in stock.Products) map[p.ProductId] = p;
        return map;
    }

    [LoggerMessage(Level = LogLevel.Information, Message = "No se pudo refrescar el stock: {Message}")]
    private static partial void LogRefreshFailed(ILogger logger, string message);

    [LoggerMessage(Level = LogLevel.Warning, Message = "Copia local de stock {Kind} ilegible: {Message}")]
    private static partial void LogCacheUnreadable(ILogger logger, string kind, string message);

    [LoggerMessage(Level = LogLevel.Error, Message = "Un suscriptor de IStockService.Changed lanzo una excepcion")]
    private static partial void LogSubscriberFailed(ILogger logger, Exception ex);
}
