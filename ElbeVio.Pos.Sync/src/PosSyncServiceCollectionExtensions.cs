/*
 * Registers the POS sync stack in a dependency-injection container and builds the HttpClient it
 * talks through. One options object is created and configured up front, then captured by every
 * factory, so all services and the endpoint provider read and change the same instance. Each
 * service is registered once as a concrete singleton, and its interfaces forward to that instance,
 * so state is shared no matter which type a consumer asks for. The host must supply the local
 * storage and status services these factories resolve, or resolution throws when they are first
 * needed. Background workers are added only when the options ask for them.
 */
using ElbeVio.Pos.Data;
using ElbeVio.Pos.Data.Cash;
using ElbeVio.Pos.Data.Sales;
using ElbeVio.Pos.Data.Storage;
using ElbeVio.Pos.Sync.Http;
using ElbeVio.Pos.Sync.Internal;
using ElbeVio.Pos.Sync.Services;
using ElbeVio.Pos.Sync.Workers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using System;
using System.Net;
using System.Net.Http;

namespace ElbeVio.Pos.Sync;

/// <summary>
/// One-stop registration for host apps. Wires the sync client, the background workers and the
/// sync status surface. The host registers its own local <see cref="IDeviceStore"/>,
/// <see cref="ISalesOutbox"/> and related storage implementations.
/// </summary>
public static class PosSyncServiceCollectionExtensions
{
    /// <summary>
    /// Every registration uses TryAdd, so anything the host registered earlier for the same service
    /// type wins. Factories run lazily, at first resolution, not here.
    /// </summary>
    public static IServiceCollection AddPosSync(this IServiceCollection s, Action<PosSyncOptions>? configure = null)
    {
        ArgumentNullException.ThrowIfNull(s);

        var options = new PosSyncOptions();
        // The callback runs once, immediately and before any registration, so the flags read below
        // (such as RunBackgroundWorkers) see its result; a null callback leaves defaults.
        configure?.Invoke(options);

        // If the host already registered PosSyncOptions, the container returns that one, but the
        // factories below still close over this local instance.
        s.TryAddSingleton(options);
        // Hosts or tests can pre-register their own TimeProvider to control time; otherwise the
        // system clock is used.
        s.TryAddSingleton(TimeProvider.System);
        // Open-generic fallback so every ILogger<T> resolves even without logging set up; if
        // AddLogging ran first, its registration is kept.
        s.TryAddSingleton(typeof(ILogger<>), typeof(Microsoft.Extensions.Logging.Abstractions.NullLogger<>));

        // GetRequiredService throws InvalidOperationException when the host has not registered
        // IDeviceStore, surfacing at first resolution rather than here.
        s.TryAddSingleton(sp => new DeviceTokenCache(sp.GetRequiredService<IDeviceStore>()));
        // Host override hook; default resolves from options.
        s.TryAddSingleton<IServerEndpointProvider>(_ => new OptionsServerEndpointProvider(options));

        // Registered as both the concrete state and ISyncStatus so the UI and the call sites
        // share the same instance.
        s.TryAddSingleton(sp => new SyncState(
            options,
            sp.GetRequiredService<TimeProvider>(),
            sp.GetRequiredService<IDeviceStore>(),
            sp.GetRequiredService<IEventLog>(),
            sp.GetRequiredService<DeviceTokenCache>(),
            sp.GetRequiredService<ILogger<SyncState>>()));
        // Forwarding registration: ISyncStatus resolves the same SyncState singleton, not a second
        // copy.
        s.TryAddSingleton<ISyncStatus>(sp => sp.GetRequiredService<SyncState>());

        s.TryAddSingleton(_ => new ClientVersionPolicy(AppInfo.Version(options)));

        // The HttpClient is created once, when this singleton is first resolved, and lives as long
        // as the container.
        s.TryAddSingleton(sp => new PosApiClient(
            CreateHttpClient(options, sp.GetRequiredService<ClientVersionPolicy>()),
            options,
            sp.GetRequiredService<IServerEndpointProvider>(),
            sp.GetRequiredService<DeviceTokenCache>(),
            sp.GetRequiredService<SyncState>(),
            sp.GetRequiredService<TimeProvider>()));
        s.TryAddSingleton<IPosApiClient>(sp => sp.GetRequiredService<PosApiClient>());

        s.TryAddSingleton(sp => new SyncEngine(
            sp.GetRequiredService<IPosApiClient>(),
            sp.GetRequiredService<ISalesOutbox>(),
            sp.GetRequiredService<ICashOutbox>(),
            sp.GetRequiredService<SyncState>(),
            sp.GetRequiredService<IOutboxStatus>(),
            sp.GetRequiredService<ILogger<SyncEngine>>()));
        s.TryAddSingleton<ISyncEngine>(sp => sp.GetRequiredService<SyncEngine>());

        s.TryAddSingleton(sp => new CatalogService(
            sp.GetRequiredService<IPosApiClient>(),
            sp.GetRequiredService<ICatalogStore>(),
            sp.GetRequiredService<SyncState>(),
            sp.GetRequiredService<ILogger<CatalogService>>()));
        s.TryAddSingleton<ICatalogService>(sp => sp.GetRequiredService<CatalogService>());

        // Pairing handshake; the host's pairing view resolves IPairingService.
        s.TryAddSingleton(sp => new PairingService(
            sp.GetRequiredService<IPosApiClient>(),
            sp.GetRequiredService<IDeviceStore>(),
            sp.GetRequiredService<IDeviceUnpairing>(),
            sp.GetRequiredService<IOutboxStatus>(),
            sp.GetRequiredService<IEventLog>(),
            sp.GetRequiredService<CatalogService>(),
            sp.GetRequiredService<SyncState>(),
            options,
            sp.GetRequiredService<ILogger<PairingService>>()));
        s.TryAddSingleton<IPairingService>(sp => sp.GetRequiredService<PairingService>());

        // Takes the concrete SyncEngine and CatalogService-style singletons directly, which
        // resolve to the same instances their interfaces forward to.
        s.TryAddSingleton(sp => new ServerOrdersService(
            sp.GetRequiredService<IPosApiClient>(),
            sp.GetRequiredService<ISaleIssuer>(),
            sp.GetRequiredService<ISalesStore>(),
            sp.GetRequiredService<SyncEngine>(),
            sp.GetRequiredService<SyncState>(),
            sp.GetRequiredService<IEventLog>(),
            options,
            sp.GetRequiredService<TimeProvider>(),
            sp.GetRequiredService<ILogger<ServerOrdersService>>()));
        s.TryAddSingleton<IServerOrdersService>(sp => sp.GetRequiredService<ServerOrdersService>());

        // Server-driven tables & accounts: one instance serves several interfaces.
        s.TryAddSingleton(sp => new TableAccountsService(
            sp.GetRequiredService<IPosApiClient>(),
            sp.GetRequiredService<ICatalogService>(),
            sp.GetRequiredService<IOpenOrdersCache>(),
            sp.GetRequiredService<SyncState>(),
            sp.GetRequiredService<ServerOrdersService>(),
            options,
            sp.GetRequiredService<TimeProvider>(),
            sp.GetRequiredService<ILogger<TableAccountsService>>()));
        // These four interfaces all resolve one TableAccountsService, so tables, order status,
        // order actions and customers share its state.
        s.TryAddSingleton<ITableAccountsService>(sp => sp.GetRequiredService<TableAccountsService>());
        s.TryAddSingleton<IOrderStatusService>(sp => sp.GetRequiredService<TableAccountsService>());
        s.TryAddSingleton<IServerOrderActions>(sp => sp.GetRequiredService<TableAccountsService>());
        s.TryAddSingleton<ICustomerDirectory>(sp => sp.GetRequiredService<TableAccountsService>());

        // Floor stock: the server's remaining-stock view of its tracked dishes, cached locally.
        s.TryAddSingleton(sp => new StockService(
            sp.GetRequiredService<IPosApiClient>(),
            sp.GetRequiredService<IStockCacheStore>(),
            sp.GetRequiredService<SyncState>(),
            sp.GetRequiredService<ServerOrdersService>(),
            sp.GetRequiredService<CatalogService>(),
            options,
            sp.GetRequiredService<TimeProvider>(),
            sp.GetRequiredService<ILogger<StockService>>()));
        s.TryAddSingleton<IStockService>(sp => sp.GetRequiredService<StockService>());

        // Receives the service provider itself alongside resolved dependencies; Versions is
        // assigned by the initializer after the constructor has run.
        s.TryAddSingleton(sp => new HeartbeatService(
            sp.GetRequiredService<IPosApiClient>(),
            sp.GetRequiredService<ISalesStore>(),
            sp.GetRequiredService<IOutboxStatus>(),
            sp.GetRequiredService<SyncState>(),
            sp.GetRequiredService<CatalogService>(),
            options,
            sp,
            sp.GetRequiredService<ILogger<HeartbeatService>>())
        { Versions = sp.GetRequiredService<ClientVersionPolicy>() });

        // Registered as a plain singleton so it can be resolved directly and also run as a hosted
        // service with the same instance.
        s.TryAddSingleton(sp => new StreamWorker(
            sp.GetRequiredService<IPosApiClient>(),
            sp.GetRequiredService<SyncEngine>(),
            sp.GetRequiredService<SyncState>(),
            sp.GetRequiredService<CatalogService>(),
            sp.GetRequiredService<ServerOrdersService>(),
            options,
            sp.GetRequiredService<IServerEndpointProvider>(),
            sp.GetRequiredService<TimeProvider>(),
            sp.GetRequiredService<ILogger<StreamWorker>>()));

        // Read once at registration time; changing the flag on options later has no effect. The
        // services above are registered either way.
        if (options.RunBackgroundWorkers)
        {
            s.AddHostedService(sp => new OutboxWorker(
                sp.GetRequiredService<SyncEngine>(),
                sp.GetRequiredService<SyncState>(),
                options,
                sp.GetRequiredService<ILogger<OutboxWorker>>()));
            s.AddHostedService(sp => new HeartbeatWorker(
                sp.GetRequiredService<SyncEngine>(),
                sp.GetRequiredService<HeartbeatService>(),
                sp.GetRequiredService<SyncState>(),
                options,
                sp.GetRequiredService<ILogger<HeartbeatWorker>>()));
            s.AddHostedService(sp => new CatalogWorker(
                sp.GetRequiredService<SyncEngine>(),
                sp.GetRequiredService<CatalogService>(),
                sp.GetRequiredService<SyncState>(),
                sp.GetRequiredService<ILogger<CatalogWorker>>()));
            // Resolves the StreamWorker singleton, so the hosted instance is the one other
            // consumers get.
            s.AddHostedService(sp => sp.GetRequiredService<StreamWorker>());
            s.AddHostedService(sp => new StockWorker(
                sp.GetRequiredService<SyncEngine>(),
                sp.GetRequiredService<StockService>(),
                sp.GetRequiredService<SyncState>(),
                options,
                sp.GetRequiredService<ILogger<StockWorker>>()));
        }

        // Returns the same collection so calls can be chained.
        return s;
    }

    /// <summary>
    /// Builds a handler chain with ClientVersionHandler outermost; disposeHandler true means
    /// disposing the client disposes the whole chain, host handler included.
    /// </summary>
    private static HttpClient CreateHttpClient(PosSyncOptions options, ClientVersionPolicy versions)
    {
        // The host factory is called each time this method runs; with PosApiClient a singleton,
        // that happens once per container.
        if (options.HttpMessageHandlerFactory is { } factory)
        {
            // Host-supplied handler.
            return new HttpClient(new ClientVersionHandler(versions) { InnerHandler = factory() }, disposeHandler: true);
        }

        // Connections are recycled every five minutes so a long-lived client picks up DNS changes;
        // ConnectTimeout bounds only establishing the connection, and at most eight connections
        // are opened per server.
        return new HttpClient(new ClientVersionHandler(versions)
        {
            InnerHandler = new SocketsHttpHandler
            {
                PooledConnectionLifetime = TimeSpan.FromMinutes(5),
                ConnectTimeout = options.RequestTimeout,
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate | DecompressionMethods.Brotli,
                MaxConnectionsPerServer = 8,
            },
        }, disposeHandler: true);
    }
}

/// <summary>
/// <see cref="IServerEndpointProvider"/> backed by the mutable <see cref="PosSyncOptions.ServerBaseUrl"/>.
/// </summary>
public sealed class OptionsServerEndpointProvider(PosSyncOptions options) : IServerEndpointProvider
{
    /// <summary>
    /// Read live from options on every access, so a change through Set or direct mutation is seen
    /// immediately.
    /// </summary>
    public Uri ServerBaseUrl => options.ServerBaseUrl;

    public event EventHandler? Changed;

    /// <summary>
    /// Writes to the shared options instance that every other service received, then raises Changed
    /// after the assignment so handlers read the new value; the event fires even when the URL is
    /// unchanged, and assigning options.ServerBaseUrl directly raises nothing.
    /// </summary>
    public void Set(Uri serverBaseUrl)
    {
        ArgumentNullException.ThrowIfNull(serverBaseUrl);
        options.ServerBaseUrl = serverBaseUrl;
        Changed?.Invoke(this, EventArgs.Empty);
    }
}
