using System.Net;
using System.Net.Sockets;
using ElbeVio.Pos.Data;
using ElbeVio.Pos.Data.Storage;
using ElbeVio.Pos.Stubs;
using ElbeVio.Pos.Sync;
using ElbeVio.Pos.Tests.App;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ElbeVio.Pos.Tests.Sync;

/// <summary>
/// The stand-in server on a free loopback port, and a till built as the program builds it
/// (AddPosData + AddPosSync, background workers on) over a temporary data folder.
/// </summary>
public sealed class SyncHost : IAsyncDisposable
{
    public const string Code = "246810";
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "elbevio-sync-" + Guid.NewGuid().ToString("N"));

    private SyncHost(PosServerHost server) => Server = server;

    public PosServerHost Server { get; }
    public IHost Host { get; private set; } = null!;

    public T Get<T>() where T : notnull => Host.Services.GetRequiredService<T>();

    public static async Task<SyncHost> StartAsync(Action<PosSyncOptions>? configure = null, bool pair = true)
    {
        var t = new SyncHost(await PosServerHost.StartAsync("http://127.0.0.1:0", pairingCode: Code));
        var builder = Microsoft.Extensions.Hosting.Host.CreateApplicationBuilder();
        builder.Logging.ClearProviders();
        builder.Services.AddPosData(o =>
        {
            o.DataDirectory = t._dir;
            o.DevMasterKeyPath = Path.Combine(t._dir, "dev", "master.key");
        });
        builder.Services.AddPosSync(o =>
        {
            o.ServerBaseUrl = new Uri(t.Server.BaseUrl);
            o.OutboxPollInterval = TimeSpan.FromMilliseconds(200);
            o.StockRefreshDebounce = TimeSpan.FromMilliseconds(100);
            configure?.Invoke(o);
        });
        t.Host = builder.Build();
        // The program's start order: the host, then the local database, then the sync engine.
        await t.Host.StartAsync();
        await t.Host.Services.InitializePosDataAsync();
        await t.Get<ISyncEngine>().StartAsync(CancellationToken.None);
        if (pair) await t.Get<IPairingService>().PairAsync(Code);
        return t;
    }

    /// <summary>Points the till at another server address, as the settings screen does.</summary>
    public void SetServer(Uri url) => ((OptionsServerEndpointProvider)Get<IServerEndpointProvider>()).Set(url);

    /// <summary>An address where nothing listens.</summary>
    public static Uri DeadAddress()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return new Uri("http://127.0.0.1:" + port);
    }

    /// <summary>A /stub/ route of the stand-in server: what the venue's back office does.</summary>
    public Task StubAsync(string path, string? json = null) => AppHarness.StubAsync(Server, path, json);

    /// <summary>
    /// Changes a price on <paramref name="server"/> through <paramref name="stub"/> until the till's catalog follows:
    /// a change made before the event stream connects is not sent, so this waits for the stream to be up.
    /// </summary>
    public static Task StreamUpAsync(PosServerHost server, ISyncStatus status, Func<string, string?, Task> stub, int seconds = 15)
    {
        var price = 300;
        return AppHarness.Until(async () =>
        {
            await stub("products/prd_cana/price", $$"""{"priceCents":{{price++}}}""");
            await Task.Delay(300);
            return status.Current.CatalogETag == server.State.CatalogEtag;
        }, seconds);
    }

    public async ValueTask DisposeAsync()
    {
        await Host.StopAsync();
        Get<PosDatabase>().ClearPool();
        await ((IAsyncDisposable)Host).DisposeAsync();
        await Server.DisposeAsync();
        await AppHarness.DeleteFolderAsync(_dir);
    }
}
