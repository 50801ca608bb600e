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
    public static IServiceCollection AddPosSync(this IServiceCollection s, Action<PosSyncOptions>? configure = null)
    {
        ArgumentNullException.ThrowIfNull(s);

        var options = new PosSyncOptions();
        configure?.Invoke(options);

        // The options object is captured directly by the factories below, so edits made after
        // registration still reach them. Only the configure callback runs before anything is
        // built.
        s.TryAddSingleton(options);
        s.TryAddSingleton(TimeProvider.System);
        // Falls back to a no-op logger only when the host has not registered logging, so
        // ILogger<T> always resolves.
        s.TryAddSingleton(typeof(ILogger<>), typeof(Microsoft.Extensions.Logging.Abstractions.NullLogger<>));

        s.TryAddSingleton(_ => new DeviceTokenCache(_.GetRequiredService<IDeviceStore>()));
        // Host override hook; default resolves from options.
        s.TryAddSingleton<IServerEndpointProvider>(_ => new OptionsServerEndpointProvider(options));

        // Registered as both the concrete state and ISyncStatus so the UI and the call sites
        // share the same instance.
        s.TryAddSingleton(_ => new SyncState(
            options,
            _.GetRequiredService<TimeProvider>(),
            _.GetRequiredService<IDeviceStore>(),
            _.GetRequiredService<IEventLog>(),
            _.GetRequiredService<DeviceTokenCache>(),
            _.GetRequiredService<ILogger<SyncState>>()));
        // Forwarding to the concrete singleton keeps one SyncState. A separate factory here would
        // create a second state that the UI would read while the clients write to the other one.
        s.TryAddSingleton<ISyncStatus>(_ => _.GetRequiredService<SyncState>());

        s.TryAddSingleton(_ => new ClientVersionPolicy(AppInfo.Version(options)));

        s.TryAddSingleton(_ => new PosApiClient(
            CreateHttpClient(options, _.GetRequiredService<ClientVersionPolicy>()),
            options,
            _.GetRequiredService<IServerEndpointProvider>(),
            _.GetRequiredService<DeviceTokenCache>(),
            _.GetRequiredService<SyncState>(),
            _.GetRequiredService<TimeProvider>()));
        // The same forwarding pattern is used for each interface below. Each one must resolve the
        // concrete singleton so callers of the interface and of the class share the same state.
        s.TryAddSingleton<IPosApiClient>(_ => _.GetRequiredService<PosApiClient>());

        s.TryAddSingleton(_ => new SyncEngine(
            _.GetRequiredService<IPosApiClient>(),
            _.GetRequiredService<ISalesOutbox>(),
            _.GetRequiredService<ICashOutbox>(),
            _.GetRequiredService<SyncState>(),
            _.GetRequiredService<IOutboxStatus>(),
            _.GetRequiredService<ILogger<SyncEngine>>()));
        s.TryAddSingleton<ISyncEngine>(_ => _.GetRequiredService<SyncEngine>());

        s.TryAddSingleton(_ => new CatalogService(
            _.GetRequiredService<IPosApiClient>(),
            _.GetRequiredService<ICatalogStore>(),
            _.GetRequiredService<SyncState>(),
            _.GetRequiredService<ILogger<CatalogService>>()));
        s.TryAddSingleton<ICatalogService>(_ => _.GetRequiredService<CatalogService>());

        // Pairing handshake; the host's pairing view resolves IPairingService.
        s.TryAddSingleton(_ => new PairingService(
            _.GetRequiredService<IPosApiClient>(),
            _.GetRequiredService<IDeviceStore>(),
            _.GetRequiredService<IDeviceUnpairing>(),
            _.GetRequiredService<IOutboxStatus>(),
            _.GetRequiredService<IEventLog>(),
            _.GetRequiredService<CatalogService>(),
            _.GetRequiredService<SyncState>(),
            options,
            _.GetRequiredService<ILogger<PairingService>>()));
        s.TryAddSingleton<IPairingService>(_ => _.GetRequiredService<PairingService>());

        s.TryAddSingleton(_ => new ServerOrdersService(
            _.GetRequiredService<IPosApiClient>(),
            _.GetRequiredService<ISaleIssuer>(),
            _.GetRequiredService<ISalesStore>(),
            _.GetRequiredService<SyncEngine>(),
            _.GetRequiredService<SyncState>(),
            _.GetRequiredService<IEventLog>(),
            options,
            _.GetRequiredService<TimeProvider>(),
            _.GetRequiredService<ILogger<ServerOrdersService>>()));
        s.TryAddSingleton<IServerOrdersService>(_ => _.GetRequiredService<ServerOrdersService>());

        // Server-driven tables & accounts: one instance serves several interfaces.
        s.TryAddSingleton(_ => new TableAccountsService(
            _.GetRequiredService<IPosApiClient>(),
            _.GetRequiredService<ICatalogService>(),
            _.GetRequiredService<IOpenOrdersCache>(),
            _.GetRequiredService<SyncState>(),
            _.GetRequiredService<ServerOrdersService>(),
            options,
            _.GetRequiredService<TimeProvider>(),
            _.GetRequiredService<ILogger<TableAccountsService>>()));
        s.TryAddSingleton<ITableAccountsService>(_ => _.GetRequiredService<TableAccountsService>());
        // These three interfaces forward to the same TableAccountsService as
        // ITableAccountsService, so they see one cache and one set of events.
        s.TryAddSingleton<IOrderStatusService>(_ => _.GetRequiredService<TableAccountsService>());
        s.TryAddSingleton<IServerOrderActions>(_ => _.GetRequiredService<TableAccountsService>());
        s.TryAddSingleton<ICustomerDirectory>(_ => _.GetRequiredService<TableAccountsService>());

        // Floor stock: the server's remaining-stock view of its tracked dishes, cached locally.
        s.TryAddSingleton(_ => new StockService(
            _.GetRequiredService<IPosApiClient>(),
            _.GetRequiredService<IStockCacheStore>(),
            _.GetRequiredService<SyncState>(),
            _.GetRequiredService<ServerOrdersService>(),
            _.GetRequiredService<CatalogService>(),
            options,
            _.GetRequiredService<TimeProvider>(),
            _.GetRequiredService<ILogger<StockService>>()));
        s.TryAddSingleton<IStockService>(_ => _.GetRequiredService<StockService>());

        // The service provider itself is passed in, so HeartbeatService can resolve dependencies
        // later. Versions is set through the initializer, after the constructor runs.
        s.TryAddSingleton(_ => new HeartbeatService(
            _.GetRequiredService<IPosApiClient>(),
            _.GetRequiredService<ISalesStore>(),
            _.GetRequiredService<IOutboxStatus>(),
            _.GetRequiredService<SyncState>(),
            _.GetRequiredService<CatalogService>(),
            options,
            _,
            _.GetRequiredService<ILogger<HeartbeatService>>())
        { Versions = _.GetRequiredService<ClientVersionPolicy>() });

        s.TryAddSingleton(_ => new StreamWorker(
            _.GetRequiredService<IPosApiClient>(),
            _.GetRequiredService<SyncEngine>(),
            _.GetRequiredService<SyncState>(),
            _.GetRequiredService<CatalogService>(),
            _.GetRequiredService<ServerOrdersService>(),
            options,
            _.GetRequiredService<IServerEndpointProvider>(),
            _.GetRequiredService<TimeProvider>(),
            _.GetRequiredService<ILogger<StreamWorker>>()));

        // Workers are only added when this flag is set at registration time. Changing it later has
        // no effect, and the services above still resolve without them.
        if (options.RunBackgroundWorkers)
        {
            s.AddHostedService(_ => new OutboxWorker(
                _.GetRequiredService<SyncEngine>(),
                _.GetRequiredService<SyncState>(),
                options,
                _.GetRequiredService<ILogger<OutboxWorker>>()));
            s.AddHostedService(_ => new HeartbeatWorker(
                _.GetRequiredService<SyncEngine>(),
                _.GetRequiredService<HeartbeatService>(),
                _.GetRequiredService<SyncState>(),
                options,
                _.GetRequiredService<ILogger<HeartbeatWorker>>()));
            s.AddHostedService(_ => new CatalogWorker(
                _.GetRequiredService<SyncEngine>(),
                _.GetRequiredService<CatalogService>(),
                _.GetRequiredService<SyncState>(),
                _.GetRequiredService<ILogger<CatalogWorker>>()));
            // StreamWorker is resolved from its singleton rather than constructed here, so the
            // hosted instance is the same one other code can resolve. A new instance here would
            // run a second stream.
            s.AddHostedService(_ => _.GetRequiredService<StreamWorker>());
            s.AddHostedService(_ => new StockWorker(
                _.GetRequiredService<SyncEngine>(),
                _.GetRequiredService<StockService>(),
                _.GetRequiredService<SyncState>(),
                options,
                _.GetRequiredService<ILogger<StockWorker>>()));
        }

        // Every registration above uses TryAdd, so anything the host registered earlier wins, and
        // calling AddPosSync twice keeps the first options instance.
        return s;
    }

    /// <summary>
    /// The HttpClient is created once, inside the PosApiClient singleton, and lives as long as the
    /// container. ClientVersionHandler always sits outermost, so every request goes through it
    /// whatever the inner handler is.
    /// </summary>
    private static HttpClient CreateHttpClient(PosSyncOptions options, ClientVersionPolicy versions)
    {
        if (options.HttpMessageHandlerFactory is { } factory)
        {
            // Host-supplied handler.
            return new HttpClient(new ClientVersionHandler(versions) { InnerHandler = factory() }, disposeHandler: true);
        }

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
    public Uri ServerBaseUrl => options.ServerBaseUrl;

    public event EventHandler? Changed;

    /// <summary>
    /// Writes through to the shared options, so every reader of options.ServerBaseUrl sees the new
    /// URL, then raises Changed so listeners can react. A null URL throws before anything changes.
    /// </summary>
    public void Set(Uri serverBaseUrl)
    {
        ArgumentNullException.ThrowIfNull(serverBaseUrl);
        options.ServerBaseUrl = serverBaseUrl;
        Changed?.Invoke(this, EventArgs.Empty);
    }
}
