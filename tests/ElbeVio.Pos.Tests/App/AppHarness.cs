using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ElbeVio.Pos.App;
using ElbeVio.Pos.App.Navigation;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.App.ViewModels;
using ElbeVio.Pos.App.Views;
using ElbeVio.Pos.Data.Storage;
using ElbeVio.Pos.Stubs;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using PosApp = ElbeVio.Pos.App.App;
using Program = ElbeVio.Pos.App.Program;

namespace ElbeVio.Pos.Tests.App;

/// <summary>
/// The program as Program.Main joins it: the host of <c>Program.CreateHost</c> over a fresh data folder,
/// pointed at the stand-in server running in-process, its view models resolved from the host's services and
/// driven on the UI thread of one Avalonia headless session (one per test process; tests queue on it).
/// <code>
/// [Fact]
/// public Task Charges_a_ticket() => AppHarness.Run(async app =>
/// {
///     var sale = await app.SignInAsync();                       // started, paired, signed in: Sale
///     var done = sale.ClearCartCommand.ExecuteAsync(null);      // a flow that asks something
///     (await app.DialogAsync&lt;ConfirmDialogViewModel&gt;()).ConfirmCommand.Execute(null);
///     await done;
/// });
/// </code>
/// Dialogs are answered through their own view models, as their views do: Confirm → ConfirmCommand or
/// CancelCommand; Amount → Entry.SetCents(…) or Entry.Press(…), then ConfirmCommand; Text → Text = …, then
/// ConfirmCommand; Choice → Pick(key).
/// </summary>
public sealed class AppHarness : IAsyncDisposable
{
    private static readonly Lazy<HeadlessUnitTestSession> Session =
        new(() => HeadlessUnitTestSession.StartNew(typeof(HeadlessProgram)));

    private static readonly HttpClient Http = new();

    private readonly string[] _args;
    private readonly Action<IServiceCollection> _configure;
    private SingleInstanceLock? _lock;
    private MainWindow? _window;

    private AppHarness(PosServerHost server, string dir, Action<IServiceCollection>? configure, string[] args)
    {
        Server = server;
        DataDirectory = dir;
        _args =
        [
            "--Pos:DataDirectory=" + dir,
            "--Pos:ServerBaseUrl=" + server.BaseUrl,
            "--Pos:DevMasterKeyPath=" + Path.Combine(dir, "dev", "master.key"),
            .. args,
        ];
        _configure = services =>
        {
            services.RemoveAll<ILoggerProvider>();
            configure?.Invoke(services);
        };
        Host = Program.CreateHost(_args, _configure);
    }

    public PosServerHost Server { get; }
    public string DataDirectory { get; }
    public IHost Host { get; private set; }

    /// <summary>The arguments the program was started with (data directory, server, key), e.g. for Program.Main.</summary>
    public IReadOnlyList<string> Args => _args;

    public T Get<T>() where T : notnull => Host.Services.GetRequiredService<T>();
    public INavigationService Navigation => Get<INavigationService>();
    public MainWindowViewModel Shell => Get<MainWindowViewModel>();
    public OverlayHost Overlay => Get<OverlayHost>();
    public ViewModelBase Page => Navigation.Current;

    /// <summary>
    /// Runs <paramref name="test"/> on the headless UI thread with a new program (built, not started) and a new
    /// stand-in server; <paramref name="configure"/> and <paramref name="args"/> go to Program.CreateHost.
    /// </summary>
    public static Task Run(Func<AppHarness, Task> test, Action<IServiceCollection>? configure = null, params string[] args)
        => Session.Value.Dispatch(async () =>
        {
            var dir = Path.Combine(Path.GetTempPath(), "elbevio-app-" + Guid.NewGuid().ToString("N"));
            await using var app = new AppHarness(await PosServerHost.StartAsync("http://127.0.0.1:0"), dir, configure, args);
            await test(app);
            return true;
        }, CancellationToken.None);

    /// <summary>Program.Main's start: the instance lock, the host, App.Services, the Startup screen and the shell.</summary>
    public async Task StartAsync()
    {
        _lock = SingleInstanceLock.TryAcquire(DataDirectory) ?? throw new InvalidOperationException("Data directory in use.");
        await Host.StartAsync();
        PosApp.Services = Host.Services;
        Get<DisplaySettings>().ApplyTheme();
        Navigation.NavigateTo<StartupViewModel>();
        _ = Shell;
        await Until(() => Page is not StartupViewModel || ((StartupViewModel)Page).Error is not null);
    }

    /// <summary>The program ends without closing anything (as in a crash) and starts again on the same data.</summary>
    public async Task RestartAsync()
    {
        await StopAsync();
        Host = Program.CreateHost(_args, _configure);
        await StartAsync();
    }

    /// <summary>Started, and paired on the Pairing screen with the server's code: the Login screen with its tiles.</summary>
    public async Task<LoginViewModel> PairAsync()
    {
        if (Navigation.Current is null) await StartAsync();
        var pairing = await PageAsync<PairingViewModel>();
        pairing.Code.TypeText(Server.PairingCode);
        var login = await PageAsync<LoginViewModel>();
        await Until(() => login.Users.Count > 0);
        return login;
    }

    /// <summary>Started, paired and signed in through the Login screen (seed users: usr_ana 1234 manager, usr_luis 2345, usr_marta 3456).</summary>
    public async Task<SaleViewModel> SignInAsync(string userId = "usr_ana", string pin = "1234")
    {
        var login = Page as LoginViewModel ?? await PairAsync();
        await Until(() => login.Users.Count > 0);
        login.Users.Single(u => u.User.Id == userId).SelectCommand.Execute(null);
        login.Pin.TypeText(pin);
        login.Pin.Press("ok");
        return await PageAsync<SaleViewModel>();
    }

    /// <summary>Waits for the screen of type <typeparamref name="T"/>.</summary>
    public async Task<T> PageAsync<T>(int seconds = 15) where T : ViewModelBase
    {
        await Until(() => Page is T, seconds);
        return (T)Page;
    }

    /// <summary>Waits for the dialog of type <typeparamref name="T"/> on top of the overlay.</summary>
    public async Task<T> DialogAsync<T>(int seconds = 15) where T : DialogViewModel
    {
        await Until(() => Overlay.Current is T, seconds);
        return (T)Overlay.Current!;
    }

    /// <summary>Polls on the UI thread (posted work runs in between) until <paramref name="done"/> holds.</summary>
    public static async Task Until(Func<bool> done, int seconds = 15)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!done())
        {
            if (DateTime.UtcNow > end) throw new TimeoutException("La condición no se cumplió a tiempo.");
            await Task.Delay(25);
        }
    }

    /// <summary>The same, for a condition that has to be read asynchronously (a store, the server).</summary>
    public static async Task Until(Func<Task<bool>> done, int seconds = 15)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!await done())
        {
            if (DateTime.UtcNow > end) throw new TimeoutException("La condición no se cumplió a tiempo.");
            await Task.Delay(100);
        }
    }

    /// <summary>A /stub/ route of the stand-in server (what the venue's other channels do).</summary>
    public Task StubAsync(string path, string? json = null) => StubAsync(Server, path, json);

    /// <summary>The same on any stand-in server (SyncHost's too).</summary>
    internal static async Task StubAsync(PosServerHost server, string path, string? json = null)
    {
        using var content = json is null ? null : new StringContent(json, System.Text.Encoding.UTF8, "application/json");
        (await Http.PostAsync(server.BaseUrl + "/stub/" + path, content)).EnsureSuccessStatusCode();
    }

    /// <summary>The program's main window, shown and laid out at the given size (headless).</summary>
    public MainWindow ShowWindow(double width = 1366, double height = 768)
    {
        _window = Get<MainWindow>();
        _window.Width = width;
        _window.Height = height;
        _window.Show();
        Dispatcher.UIThread.RunJobs();
        return _window;
    }

    /// <summary>The texts a user sees in the window (visible TextBlocks, top to bottom as laid out).</summary>
    public static IReadOnlyList<string> Texts(Visual root) => root.GetVisualDescendants()
        .OfType<TextBlock>()
        .Where(t => t.IsEffectivelyVisible && !string.IsNullOrEmpty(t.Text))
        .Select(t => t.Text!)
        .ToList();

    private async Task StopAsync()
    {
        _window?.Close();
        _window = null;
        PosApp.Services = null;
        using (var stop = new CancellationTokenSource(TimeSpan.FromSeconds(5))) await Host.StopAsync(stop.Token);
        Get<PosDatabase>().ClearPool();
        await ((IAsyncDisposable)Host).DisposeAsync();
        _lock?.Dispose();
    }

    public async ValueTask DisposeAsync()
    {
        await StopAsync();
        await Server.DisposeAsync();
        await DeleteFolderAsync(DataDirectory);
    }

    /// <summary>Deletes a test's data folder (SyncHost's too), retrying a while.</summary>
    internal static async Task DeleteFolderAsync(string dir)
    {
        // Work already under way when the host stopped (a download, a last write) may still add a file.
        for (var attempt = 0; Directory.Exists(dir) && attempt < 50; attempt++)
        {
            try { Directory.Delete(dir, recursive: true); }
            catch (IOException) { await Task.Delay(100); }
        }
    }

    /// <summary>The program's own Avalonia builder (App, fonts) on the headless platform.</summary>
    private static class HeadlessProgram
    {
        public static AppBuilder BuildAvaloniaApp() => Program.BuildAvaloniaApp().UseHeadless(new AvaloniaHeadlessPlatformOptions());
    }
}
