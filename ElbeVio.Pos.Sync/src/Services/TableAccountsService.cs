/*
 * Serves the floor plan and the open table accounts, and forwards every account, order-status,
 * invoice and customer call to the server through one guard. The floor plan is built from the
 * local menu. Accounts come from the server, and every successful response is merged into the
 * shared snapshot `_current`, saved to the local cache and announced through `AccountsChanged`.
 * Each change notice from `ServerOrdersService` schedules one delayed refresh. When the server
 * cannot be reached, the last saved copy is published instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Data.Storage;
using ElbeVio.Pos.Sync.Http;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace ElbeVio.Pos.Sync.Services;

/// <summary>
/// Implementación de <see cref="ITableAccountsService"/>: plano de sala + cuentas abiertas. El plano sale del menú local (que trae
/// sus mesas); las cuentas, del servidor, con la última copia buena guardada para pintar algo al arranque y sin red.
/// </summary>
public sealed partial class TableAccountsService : IServerOrderActions, ICustomerDirectory, ITableAccountsService, IOrderStatusService, IDisposable
{
    private readonly IPosApiClient _api;
    private readonly ICatalogService _catalog;
    private readonly IOpenOrdersCache _cache;
    private readonly SyncState _state;
    private readonly ServerOrdersService _orders;
    private readonly PosSyncOptions _options;
    private readonly TimeProvider _clock;
    private readonly ILogger<TableAccountsService> _logger;

    /// <summary>
    /// Lets only one refresh run at a time, so a live result and a cached result cannot overwrite
    /// each other halfway through.
    /// </summary>
    private readonly SemaphoreSlim _refreshGate = new(1, 1);
    /// <summary>
    /// Guards `_current` only. It is never held across an await, so cache writes and event handlers
    /// run outside it.
    /// </summary>
    private readonly Lock _lock = new();
    /// <summary>
    /// Null until the first successful refresh or cache load. Until then, `ApplyAsync` only raises
    /// the event and saves nothing.
    /// </summary>
    private OpenAccountsSnapshot? _current;
    /// <summary>
    /// 0 or 1, changed only with `Interlocked`; 1 means a delayed refresh is already queued.
    /// </summary>
    private int _refreshQueued;

    internal TableAccountsService(
        IPosApiClient api,
        ICatalogService catalog,
        IOpenOrdersCache cache,
        SyncState state,
        ServerOrdersService orders,
        PosSyncOptions options,
        TimeProvider clock,
        ILogger<TableAccountsService> logger)
    {
        _api = api;
        _catalog = catalog;
        _cache = cache;
        _state = state;
        _orders = orders;
        _options = options;
        _clock = clock;
        _logger = logger;
        // Each order change from `ServerOrdersService` ends up in `OnOrdersChanged`. `Dispose`
        // removes this handler again.
        _orders.OrdersChanged += OnOrdersChanged;
    }

    public bool IsAvailable => true;

    public OpenAccountsSnapshot? Current
    {
        get { lock (_lock) return _current; }
    }

    public event EventHandler? AccountsChanged;

    public async Task<TableFloor> GetFloorAsync(CancellationToken ct = default)
    {
        // Reads the local catalog only: no server call and no `Guard`, so the floor plan is
        // available even when the device is not paired.
        var menu = await _catalog.GetLocalAsync(ct).ConfigureAwait(false);
        return TableFloor.From(menu);
    }

    public async Task<OpenAccountsSnapshot?> RefreshAsync(CancellationToken ct = default)
    {
        // Concurrent callers wait here in turn and each one then does its own full fetch.
        await _refreshGate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // When the device cannot talk to the server, this skips straight to the cached copy
            // instead of throwing as `Guard` does.
            if (_state.CanTalkToServer)
            {
                try
                {
                    OpenOrdersResponse response = await _api.GetOpenOrdersAsync(ct).ConfigureAwait(false);
                    // The last argument, true, marks a live snapshot. `FetchedAt` is the
                    // restaurant's local time, while `ServerTime` comes from the response.
                    var snapshot = new OpenAccountsSnapshot(response.Orders, PosTimeNow(), response.ServerTime, true);
                    // Saved before publishing. A failed save is only logged, so the live data is
                    // still published.
                    await SaveCacheAsync(snapshot).ConfigureAwait(false);
                    Publish(snapshot);
                    return snapshot;
                }
                catch (PosApiException ex)
                {
                    // Only `PosApiException` falls through to the cache. Any other exception
                    // reaches the caller after the gate is released.
                    LogRefreshFailed(_logger, ex.Code, ex.Message);
                }
            }

            // Reached both when the device cannot talk to the server and after an API failure. A
            // null result leaves `_current` untouched.
            OpenAccountsSnapshot? cached = await LoadCacheAsync(ct).ConfigureAwait(false);
            if (cached is not null)
            {
                Publish(cached);
            }

            return cached;
        }
        finally
        {
            _refreshGate.Release();
        }
    }

    public async Task<OpenAccountResponse> OpenAsync(OpenAccountRequest request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        // Idempotent: a response that was not received for certain is sent once more. The returned
        // account is then merged locally right away rather than at the next poll.
        OpenAccountResponse response = await IdempotentAsync(() => _api.OpenAccountAsync(request, ct), ct).ConfigureAwait(false);
        await ApplyAsync(response.Account).ConfigureAwait(false);
        return response;
    }

    public async Task<OpenOrder> GetAsync(string orderId, CancellationToken ct = default)
    {
        global::ElbeVio.Pos.Core.Contract.AccountResponse response = await Guard(() => _api.GetAccountAsync(orderId, ct)).ConfigureAwait(false);
        await ApplyAsync(response.Account).ConfigureAwait(false);
        return response.Account;
    }

    public async Task<AddRoundResponse> AddRoundAsync(string orderId, AddRoundRequest request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        AddRoundResponse response = await IdempotentAsync(() => _api.AddRoundAsync(orderId, request, ct), ct).ConfigureAwait(false);
        await ApplyAsync(response.Account).ConfigureAwait(false);
        return response;
    }

    public async Task<RemoveLineResponse> RemoveLineAsync(string orderId, string itemId, RemoveLineRequest request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        RemoveLineResponse response = await IdempotentAsync(() => _api.RemoveLineAsync(orderId, itemId, request, ct), ct).ConfigureAwait(false);
        await ApplyAsync(response.Account).ConfigureAwait(false);
        return response;
    }

    public async Task<FireCourseResponse> FireCourseAsync(string orderId, FireCourseRequest request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        FireCourseResponse response = await Guard(() => _api.FireCourseAsync(orderId, request, ct)).ConfigureAwait(false);
        await ApplyAsync(response.Account).ConfigureAwait(false);
        return response;
    }

    public async Task<MoveAccountResponse> MoveAsync(string orderId, MoveAccountRequest request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        MoveAccountResponse response = await Guard(() => _api.MoveAccountAsync(orderId, request, ct)).ConfigureAwait(false);
        // On a merge the source account disappears from the snapshot. For example, with `[A, B]`
        // and A merged into B, both ids are removed and B is added back, giving `[B]`.
        await ApplyAsync(response.Account, response.Merged ? response.FromOrderId : null).ConfigureAwait(false);
        return response;
    }

    public async Task<OpenOrder> UpdateAsync(string orderId, UpdateAccountRequest request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        global::ElbeVio.Pos.Core.Contract.AccountResponse response = await Guard(() => _api.UpdateAccountAsync(orderId, request, ct)).ConfigureAwait(false);
        await ApplyAsync(response.Account).ConfigureAwait(false);
        return response.Account;
    }

    public async Task<PreBillResponse> PreBillAsync(string orderId, PreBillRequest request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        PreBillResponse response = await Guard(() => _api.PreBillAsync(orderId, request, ct)).ConfigureAwait(false);
        await ApplyAsync(response.Account).ConfigureAwait(false);
        return response;
    }

    public async Task<UpdateOrderStatusResponse> UpdateStatusAsync(string orderId, UpdateOrderStatusRequest request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        // Updates no snapshot. Raising `OrdersChanged` triggers `OnOrdersChanged` here, which
        // brings a delayed full refresh.
        UpdateOrderStatusResponse response = await IdempotentAsync(() => _api.UpdateOrderStatusAsync(orderId, request, ct), ct).ConfigureAwait(false);
        _orders.RaiseOrdersChanged();
        return response;
    }

    public async Task<CancelOrderResponse> CancelOrderAsync(string orderId, CancelOrderRequest request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        CancelOrderResponse response = await IdempotentAsync(() => _api.CancelOrderAsync(orderId, request, ct), ct).ConfigureAwait(false);
        // The cancelled order is applied first. If it is no longer open, `ApplyAsync` drops it
        // from the snapshot, and a delayed refresh follows.
        await ApplyAsync(response.Order).ConfigureAwait(false);
        _orders.RaiseOrdersChanged();
        return response;
    }

    public async Task<CancelOrderLineResponse> CancelOrderLineAsync(string orderId, string itemId, CancelOrderLineRequest request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        // Only a delayed refresh follows, because the response carries no account to merge.
        CancelOrderLineResponse response = await IdempotentAsync(() => _api.CancelOrderLineAsync(orderId, itemId, request, ct), ct).ConfigureAwait(false);
        _orders.RaiseOrdersChanged();
        return response;
    }

    public Task<InvoiceOrderResponse> InvoiceOrderAsync(string orderId, InvoiceOrderRequest request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        // Neither the snapshot nor `OrdersChanged` is touched after invoicing.
        return IdempotentAsync(() => _api.InvoiceOrderAsync(orderId, request, ct), ct);
    }

    public Task<OrderTicketResponse> GetOrderTicketAsync(string orderId, CancellationToken ct = default)
        => Guard(() => _api.GetOrderTicketAsync(orderId, ct));

    public Task<OrderHistoryResponse> GetHistoryAsync(DateOnly? date, CancellationToken ct = default)
        => Guard(() => _api.GetOrderHistoryAsync(date, ct));

    public async Task<IReadOnlyList<CustomerSearchResult>> SearchAsync(string query, CancellationToken ct = default)
    {
        // A null query counts as empty. Queries shorter than `ICustomerDirectory.MinQueryLength`
        // return an empty list without calling `Guard` or the server.
        string q = (query ?? string.Empty).Trim();
        if (q.Length < ICustomerDirectory.MinQueryLength)
        {
            return [];
        }

        CustomerSearchResponse response = await Guard(() => _api.SearchCustomersAsync(q, ct)).ConfigureAwait(false);
        return response.Customers;
    }

    public Task<CreateCustomerResponse> CreateAsync(CreateCustomerRequest request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        return IdempotentAsync(() => _api.CreateCustomerAsync(request, ct), ct);
    }

    public Task<UpdateCustomerResponse> UpdateAsync(string customerId, UpdateCustomerRequest request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        return IdempotentAsync(() => _api.UpdateCustomerAsync(customerId, request, ct), ct);
    }

    public void Dispose()
    {
        // Unsubscribes, so `ServerOrdersService` no longer calls into this instance or keeps it
        // reachable.
        _orders.OrdersChanged -= OnOrdersChanged;
        _refreshGate.Dispose();
    }

    // -------------------------- internos --------------------------

    /// <summary>
    /// Si la respuesta de una operación idempotente no llega con certeza, se reintenta <b>la misma petición</b> una vez
    /// (mientras no se haya cancelado), para que el servidor devuelva la consecuencia ya registrada.
    /// </summary>
    private async Task<T> IdempotentAsync<T>(Func<Task<T>> send, CancellationToken ct)
    {
        try
        {
            // Goes through `Guard` on each attempt, so the pairing check and the conflict handling
            // apply to the retry as well.
            return await Guard(send).ConfigureAwait(false);
        }
        catch (PosApiException ex) when (ex.IsUncertain && !ct.IsCancellationRequested)
        {
            LogRetry(_logger, ex.Code);
            // At most one retry, reusing the same delegate and therefore the same request object.
            // A second failure of any kind reaches the caller.
            return await Guard(send).ConfigureAwait(false);
        }
    }

    /// <summary>Corta la llamada cuando el equipo no puede hablar con el servidor. Ante un conflicto que trae la cuenta,
    /// la aplica a la copia vigente antes de relanzar el error.</summary>
    private async Task<T> Guard<T>(Func<Task<T>> send)
    {
        // Fails fast with a `PosApiException` coded `DEVICE_REVOKED` and status 401.
        // `IdempotentAsync` only retries uncertain errors, and it catches this exception only when
        // `IsUncertain` is set.
        if (!_state.CanTalkToServer)
        {
            throw new PosApiException(
                "DEVICE_REVOKED",
                "Este equipo no está emparejado o ha sido revocado: no se pueden tocar las cuentas.",
                401,
                false,
                null);
        }

        try
        {
            return await send().ConfigureAwait(false);
        }
        catch (PosApiException ex) when (ex.Conflict is AccountConflictDetails { Account: { } account })
        {
            // A conflict that carries the account still updates the snapshot. `throw;` then
            // rethrows the original exception with its stack trace intact.
            await ApplyAsync(account).ConfigureAwait(false);
            throw;
        }
    }

    /// <summary>Sustituye la copia vigente y la pinta: la consecuencia de una respuesta no espera al siguiente sondeo.</summary>
    private async Task ApplyAsync(OpenOrder account, string? removedOrderId = null)
    {
        OpenAccountsSnapshot? snapshot;
        lock (_lock)
        {
            if (_current is null)
            {
                snapshot = null;
            }
            else
            {
                // Removes both the returned account and, when given, the merged source id; a null
                // `removedOrderId` matches no order. The account is added back at the end of the
                // list, so its position can change.
                var orders = _current.Orders
                    .Where(o => !string.Equals(o.Id, account.Id, StringComparison.Ordinal)
                             && !string.Equals(o.Id, removedOrderId, StringComparison.Ordinal))
                    .ToList();
                // Closed accounts are simply left out, which is how paid or cancelled accounts
                // leave the floor.
                if (account.IsOpen)
                {
                    orders.Add(account);
                }

                // A new snapshot is built with `with`. `FetchedAt`, `ServerTime` and the live flag
                // are kept from the previous snapshot, and readers holding the old instance keep
                // an unchanged list.
                snapshot = _current with { Orders = orders };
                _current = snapshot;
            }
        }

        if (snapshot is not null)
        {
            await SaveCacheAsync(snapshot).ConfigureAwait(false);
        }

        // Raised even when `_current` is null and nothing was merged.
        RaiseChanged();
    }

    private void Publish(OpenAccountsSnapshot snapshot)
    {
        lock (_lock)
        {
            // Replaced as a whole, and nothing is merged. A cached snapshot replaces a newer live
            // one only through `RefreshAsync` paths that failed first.
            _current = snapshot;
        }

        RaiseChanged();
    }

    /// <summary>Un suscriptor que falla no debe abortar la copia vigente ni el resto de notificaciones.</summary>
    private void RaiseChanged()
    {
        try
        {
            // Each `AccountsChanged` handler runs synchronously on the calling thread. A throwing
            // handler is logged, but it stops any later handlers in the same invocation.
            AccountsChanged?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            LogSubscriberFailed(_logger, ex);
        }
    }

    private async Task SaveCacheAsync(OpenAccountsSnapshot snapshot)
    {
        try
        {
            // Misma forma que el JSON de API (PosJson): al releerse se recupera la misma instantánea.
            string json = PosJson.Serialize(new OpenOrdersResponse { Orders = snapshot.Orders, ServerTime = snapshot.ServerTime });
            // The cache entry is stamped with the server time of the snapshot, not the local time.
            await _cache.SaveAsync(json, snapshot.ServerTime).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is PosException or SqliteException or InvalidOperationException)
        {
            // Ya están pintadas y son autoritativas; perder la copia de resguardo degrada a la siguiente lectura en vivo.
            LogCacheFailed(_logger, ex);
        }
    }

    private async Task<OpenAccountsSnapshot?> LoadCacheAsync(CancellationToken ct)
    {
        try
        {
            // Returns null when nothing has been saved yet. A failed read or unparsable JSON is
            // logged and also returns null.
            OpenOrdersCacheEntry? entry = await _cache.GetAsync(ct).ConfigureAwait(false);
            if (entry is null)
            {
                return null;
            }

            OpenOrdersResponse body = PosJson.Deserialize<OpenOrdersResponse>(entry.Json);
            // The live flag is false, so consumers can tell a cached copy from fresh data;
            // `FetchedAt` keeps the moment of the original fetch.
            return new OpenAccountsSnapshot(body.Orders, FetchedAt: entry.FetchedAt, entry.ServerTime, false);
        }
        catch (Exception ex) when (ex is JsonException or SqliteException or InvalidOperationException)
        {
            LogCacheFailed(_logger, ex);
            return null;
        }
    }

    /// <summary>Instante actual en hora local del restaurante.</summary>
    private DateTimeOffset PosTimeNow() => PosTime.LocalNow(_clock);

    /// <summary>Tras un cambio en los pedidos se refresca el plano de cuentas con un único disparador en cola, tras el
    /// margen configurado en <c>AccountsRefreshDebounce</c>.</summary>
    private void OnOrdersChanged(object? sender, EventArgs e)
    {
        // `Exchange` returns the previous value. If it was already 1, a refresh is queued and this
        // notice is absorbed, so a burst of changes costs one refresh.
        if (Interlocked.Exchange(ref _refreshQueued, 1) == 1)
        {
            return;
        }

        _ = Task.Run(async () =>
        {
            try
            {
                // A zero or negative delay skips the wait. The delay uses the injected
                // `TimeProvider`, so tests can advance it.
                if (_options.AccountsRefreshDebounce > TimeSpan.Zero)
                {
                    await Task.Delay(_options.AccountsRefreshDebounce, _clock).ConfigureAwait(false);
                }

                // Cleared before refreshing, so changes arriving during the refresh queue another
                // one instead of being lost.
                Interlocked.Exchange(ref _refreshQueued, 0);
                await RefreshAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // The flag is also cleared on failure, so later notices can schedule again. The
                // exception type name is logged in place of an API code.
                Interlocked.Exchange(ref _refreshQueued, 0);
                LogRefreshFailed(_logger, ex.GetType().Name, ex.Message);
            }
        });
    }

    [LoggerMessage(Level = LogLevel.Information, Message = "No se pudieron leer las cuentas abiertas: {Code} {Message}")]
    private static partial void LogRefreshFailed(ILogger logger, string code, string message);

    /// <summary>
    /// The retried request is the same object, so it carries the same `clientRequestId`.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Information, Message = "Cuentas: sin respuesta ({Code}); se repite con el mismo clientRequestId")]
    private static partial void LogRetry(ILogger logger, string code);

    [LoggerMessage(Level = LogLevel.Warning, Message = "No se pudo guardar o leer la copia local de las cuentas")]
    private static partial void LogCacheFailed(ILogger logger, Exception ex);

    [LoggerMessage(Level = LogLevel.Error, Message = "Un suscriptor de AccountsChanged lanzo una excepcion")]
    private static partial void LogSubscriberFailed(ILogger logger, Exception ex);
}
