/*
 * Builds the dependency-injection host for the point-of-sale app and then runs the Avalonia
 * desktop UI on top of it. Main lets Velopack handle its startup work, creates the host, and takes
 * a lock on the data directory so only one instance runs. Only then does it start the hosted
 * services, share the service provider with App and start the UI. CreateHost settles the data
 * directory and the server address once, then registers services, view models and the main window.
 * Shutdown runs in a fixed order after the UI exits.
 */
using System;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.App.Services.Updates;
using ElbeVio.Pos.App.Styles;
using ElbeVio.Pos.App.ViewModels;
using ElbeVio.Pos.App.Views;
using ElbeVio.Pos.Data;
using ElbeVio.Pos.Data.Storage;
using ElbeVio.Pos.Printing;
using ElbeVio.Pos.Sync;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;

namespace ElbeVio.Pos.App;

internal static class Program
{
    [STAThread]
    public static int Main(string[] args)
    {
        // Velopack runs first. Turning off auto-apply means a pending update is not installed
        // during this startup.
        Velopack.VelopackApp.Build()
            .SetAutoApplyOnStartup(false)
            .Run();

        // The host is built before the lock because the lock path comes from the data directory in
        // PosAppOptions, and that path is only settled inside CreateHost.
        using var host = CreateHost(args);

        using var instanceLock = SingleInstanceLock.TryAcquire(host.Services.GetRequiredService<PosAppOptions>().DataDirectory);
        // A second instance on the same data directory shows a notice and exits with code 2. It
        // never starts hosted services or the UI.
        if (instanceLock is null)
        {
            SingleInstanceLock.ShowAlreadyRunning();
            return 2;
        }

        // Hosted services start only once the lock is held. App.Services is set before the UI
        // starts, so App can resolve services from its first callback.
        host.Start();
        App.Services = host.Services;
        StartupLog.Write(host.Services);

        try
        {
            return BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
        }
        finally
        {
            // Shutdown order matters. Hosted services get up to five seconds to stop, then the
            // update service is told the app is exiting, and only then are the database pools
            // cleared. This runs even if the UI loop throws.
            host.StopAsync(TimeSpan.FromSeconds(5)).GetAwaiter().GetResult();
            host.Services.GetService<AppUpdateService>()?.OnAppExiting();
            PosDatabase.ClearPools();
        }
    }

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithPosFonts()
            .LogToTrace();

    /// <summary>
    /// Tests or other callers can pass configureServices. It runs after every built-in
    /// registration, so later registrations of the same service type win single-instance
    /// resolution.
    /// </summary>
    public static IHost CreateHost(string[] args, Action<IServiceCollection>? configureServices = null)
    {
        var builder = Microsoft.Extensions.Hosting.Host.CreateApplicationBuilder(new HostApplicationBuilderSettings
        {
            Args = args,
            ContentRootPath = AppContext.BaseDirectory
        });

        // A missing "Pos" section yields default options. A blank DataDirectory falls back to the
        // platform default, and the result is written back into the options singleton. Main reads
        // that value for the instance lock.
        var options = builder.Configuration.GetSection("Pos").Get<PosAppOptions>() ?? new PosAppOptions();
        var dataDirectory = string.IsNullOrWhiteSpace(options.DataDirectory)
            ? PosDataPaths.DefaultDataDirectory()
            : options.DataDirectory;
        options.DataDirectory = dataDirectory;

        builder.Services.AddSingleton(options);
        builder.Services.AddPosData(o =>
        {
            o.DataDirectory = dataDirectory;
            if (!string.IsNullOrWhiteSpace(options.DevMasterKeyPath))
            {
                o.DevMasterKeyPath = options.DevMasterKeyPath;
            }
        });

        var serverStore = new ServerAddressStore(dataDirectory);
        var serverUrl = serverStore.Load()
            ?? (ServerAddressStore.TryParse(options.ServerBaseUrl, out var configured) ? configured : new Uri("http://localhost:3000"));
        builder.Services.AddSingleton(serverStore);
        // When ServerAddress changes the URL, its callback pushes the new value into
        // PosSyncOptions. PosSyncOptions is resolved when the callback runs, not when it is
        // registered.
        builder.Services.AddSingleton(sp => new ServerAddress(serverStore, serverUrl, url => sp.GetRequiredService<PosSyncOptions>().ServerBaseUrl = url));
        builder.Services.AddSingleton<IServerEndpointProvider>(sp => sp.GetRequiredService<ServerAddress>());

        builder.Services.AddPosSync(o =>
        {
            o.ServerBaseUrl = serverUrl;
        });
        builder.Services.AddPosPrinting(o =>
        {
            o.DataDirectory = dataDirectory;
        });
        // TryAdd only registers this if AddPosPrinting has not already registered an
        // IPrinterHealth.
        builder.Services.TryAddSingleton<IPrinterHealth, PrinterHealthBridge>();

        builder.Services.AddSingleton<IUiDispatcher, AvaloniaUiDispatcher>();
        builder.Services.AddSingleton<AppRuntimeState>();
        builder.Services.AddSingleton<PosSession>();
        builder.Services.AddSingleton<PinLockout>();
        builder.Services.AddSingleton<OverlayHost>();
        // Interface registrations like this one point at the concrete singleton, so the interface
        // and the class resolve to the same object.
        builder.Services.AddSingleton<IOverlayService>(sp => sp.GetRequiredService<OverlayHost>());
        builder.Services.AddSingleton<CheckoutService>();
        builder.Services.AddSingleton<OrderActionsFlow>();
        builder.Services.AddSingleton<InvoiceCustomerService>();
        builder.Services.AddSingleton<ParkedTickets>();
        builder.Services.AddSingleton<PosPreferences>();
        builder.Services.AddSingleton<DisplaySettings>();
        builder.Services.AddSingleton<CatalogFreshness>();
        builder.Services.AddSingleton<CatalogImageOptions>();
        builder.Services.AddSingleton<CatalogImageCache>();
        builder.Services.AddSingleton<SystemAlertSound>();
        builder.Services.AddSingleton<IAlertSound>(sp => sp.GetRequiredService<SystemAlertSound>());
        builder.Services.AddSingleton<CartBackupService>();
        builder.Services.AddSingleton<GlobalExceptionHandler>();
        builder.Services.AddSingleton<Navigation.INavigationService, Navigation.NavigationService>();
        builder.Services.AddSingleton<MainWindowViewModel>();
        builder.Services.AddSingleton<StatusBarViewModel>();
        builder.Services.AddSingleton<WhatsappNoticeViewModel>();
        // Transient view models are created fresh each time they are resolved. The singleton ones
        // keep their state for the life of the app.
        builder.Services.AddTransient<StartupViewModel>();
        builder.Services.AddTransient<PairingViewModel>();
        builder.Services.AddTransient<LoginViewModel>();
        builder.Services.AddSingleton<SaleViewModel>();
        builder.Services.AddSingleton<ServerOrdersViewModel>();
        builder.Services.AddSingleton<TablesViewModel>();
        builder.Services.AddTransient<TicketsViewModel>();
        builder.Services.AddTransient<CashViewModel>();
        builder.Services.AddTransient<SettingsViewModel>();
        builder.Services.AddPosUpdates(dataDirectory);

        // The window is built by a factory so that its DataContext is the singleton
        // MainWindowViewModel.
        builder.Services.AddSingleton<MainWindow>(sp => new MainWindow(
            sp.GetRequiredService<PosAppOptions>(),
            sp.GetRequiredService<DisplaySettings>())
        {
            DataContext = sp.GetRequiredService<MainWindowViewModel>()
        });

        configureServices?.Invoke(builder.Services);
        return builder.Build();
    }
}
