/*
 * Tests the update flow against a Velopack install faked once per process. Run first forces
 * Installed, which writes a package folder, an app folder, a feed folder with one full package and
 * its releases.linux.json, and an update.sh script, and then runs VelopackApp with a test locator.
 * Before each test body, Run also removes any downloaded packages, registers a counting Lifetime
 * as IAppLifetime, and writes update settings that point the feed at the local folder. Tests read
 * the app's shutdown requests from Lifetime and the updater's launches from the lines of
 * launches.txt.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.App.Services.Updates;
using ElbeVio.Pos.App.ViewModels;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Data.Cash;
using ElbeVio.Pos.Sync.Services;
using Microsoft.Extensions.DependencyInjection;
using Velopack;
using Velopack.Locators;
using static ElbeVio.Pos.Tests.App.TicketsCash.Till;

namespace ElbeVio.Pos.Tests.App.Settings;

/// <summary>
/// Updates through AppUpdateService and the program's Velopack backend. This process counts as
/// installed version 1.0.0 through Velopack's own test locator; the feed is a folder named in updates.json
/// holding a 9.9.9 release, and the updater is a script that writes down how Velopack launched it.
/// </summary>
public sealed class UpdatesTests
{
    /// <summary>
    /// Root is keyed by process id, so separate test processes never share a feed or a launch log.
    /// </summary>
    private static readonly string Root = Path.Combine(Path.GetTempPath(), "elbevio-updates-" + Environment.ProcessId);
    private static readonly string Feed = Path.Combine(Root, "feed");
    private static readonly string Launches = Path.Combine(Root, "launches.txt");

    /// <summary>
    /// Lazy makes the fake install and VelopackApp.Run happen only once per process, on the first
    /// call to Run, whichever test comes first.
    /// </summary>
    private static readonly Lazy<bool> Installed = new(() =>
    {
        // The whole temp root is removed when the process exits.
        AppDomain.CurrentDomain.ProcessExit += (_, _) => Directory.Delete(Root, recursive: true);
        var packages = Directory.CreateDirectory(Path.Combine(Root, "packages")).FullName;
        var app = Directory.CreateDirectory(Path.Combine(Root, "app")).FullName;
        Directory.CreateDirectory(Feed);
        var updater = Path.Combine(app, "update.sh");
        // The script appends one line per launch holding the arguments it received, and
        // LaunchCount counts those lines.
        File.WriteAllText(updater, "#!/bin/sh\necho \"$@\" >> '" + Launches + "'\n");
        // The script needs the execute bit to run. SetUnixFileMode is not supported on Windows, so
        // this setup runs only on Unix.
        File.SetUnixFileMode(updater, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

        const string package = "ElbeVioPos-9.9.9-full.nupkg";
        // The package is a minimal zip that holds only a nuspec with id, version 9.9.9, channel
        // linux and main exe.
        using (var zip = ZipFile.Open(Path.Combine(Feed, package), ZipArchiveMode.Create))
        using (var nuspec = new StreamWriter(zip.CreateEntry("ElbeVioPos.nuspec").Open()))
            nuspec.Write("<?xml version=\"1.0\"?><package><metadata><id>ElbeVioPos</id><version>9.9.9</version><title>ElbeVio POS</title>"
                + "<description>ElbeVio POS</description><authors>ElbeVio</authors><channel>linux</channel><mainExe>ElbeVio.Pos</mainExe></metadata></package>");
        // The package is read back after the zip is disposed, so the hash and size in the release
        // index match the finished file.
        var bytes = File.ReadAllBytes(Path.Combine(Feed, package));
        // This is the release index for the linux channel; NotesText is later expected to render
        // its markdown notes as plain text.
        File.WriteAllText(Path.Combine(Feed, "releases.linux.json"), $$"""
            {"Assets":[{"PackageId":"ElbeVioPos","Version":"9.9.9","Type":"Full","FileName":"{{package}}","SHA256":"{{Convert.ToHexString(SHA256.HashData(bytes))}}",
              "Size":{{bytes.Length}},"NotesMarkdown":"## 9.9.9\n\n- **Cobro** más rápido."}]}
            """);

        // Auto-apply is off, so nothing installs during setup. The locator reports an install at
        // 1.0.0 with update.sh as its updater.
        VelopackApp.Build().SetAutoApplyOnStartup(false)
            .SetLocator(new TestVelopackLocator("ElbeVioPos", "1.0.0", packages, app, app, updater, "linux"))
            .Run();
        return true;
    });

    /// <summary>
    /// Counts shutdown requests instead of ending the process, so tests can assert that the app
    /// asked to close.
    /// </summary>
    private sealed class Lifetime : IAppLifetime
    {
        public int Shutdowns;
        public void RequestShutdown() => Shutdowns++;
    }

    private static Task Run(Func<AppHarness, Lifetime, Task> test, params string[] args)
    {
        // Forces the one-time install before anything else touches Root.
        _ = Installed.Value;
        // Each test starts with nothing downloaded.
        foreach (var file in Directory.GetFiles(Path.Combine(Root, "packages"), "*.nupkg")) File.Delete(file);
        var lifetime = new Lifetime();
        return AppHarness.Run(async app =>
        {
            // The data directory is created first in case it does not exist yet, and the update
            // settings file in it points the feed at the local folder.
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(app.DataDirectory).FullName, UpdateSettingsStore.FileName), $$"""{ "feedUrl": "{{Feed}}" }""");
            await test(app, lifetime);
        }, s => s.AddSingleton<IAppLifetime>(lifetime), args);
    }

    /// <summary>
    /// Returns zero before the first launch, because the log exists only once the script has run.
    /// </summary>
    private static int LaunchCount() => File.Exists(Launches) ? File.ReadAllLines(Launches).Length : 0;

    [Fact]
    public Task An_installed_copy_finds_downloads_and_installs_a_newer_release_now() => Run(async (app, lifetime) =>
    {
        await app.SignInAsync();
        var updates = app.Get<UpdatesViewModel>();
        // The install text reflects the installed state reported by the test locator.
        Assert.Equal("Instalada (se actualiza sola)", updates.InstallText);

        await updates.CheckCommand.ExecuteAsync(null);
        // The check goes on to download the release; the wait is for the ready state.
        await AppHarness.Until(() => updates.IsReady);
        Assert.Equal(("9.9.9", "Actualización lista"), (updates.AvailableVersion, updates.BadgeText));
        // The markdown heading and bullet come out as plain text, with a bullet character and no
        // bold markers.
        Assert.Equal("9.9.9\n\n• Cobro más rápido.", updates.NotesText);
        // Both sides are parsed as Uri, so a path and a file URI for it compare equal; a null
        // FeedText fails the assert.
        Assert.Equal(new Uri(Feed + "/"), updates.FeedText is { } feed ? new Uri(feed) : null);

        updates.OpenAboutCommand.Execute(null);
        Assert.True((await app.PageAsync<SettingsViewModel>()).IsAboutPage);

        var launches = LaunchCount();
        // Installing asks for confirmation. After OkAsync the app requests one shutdown, and
        // update.sh is launched without the test waiting for it.
        var installing = updates.InstallNowCommand.ExecuteAsync(null);
        await OkAsync(app);
        await installing;
        Assert.Equal(1, lifetime.Shutdowns);
        await AppHarness.Until(() => LaunchCount() > launches);
        // The last launch applies the downloaded 9.9.9 package from the packages folder.
        Assert.Contains("apply --package " + Path.Combine(Root, "packages", "ElbeVioPos-9.9.9-full.nupkg"), File.ReadAllLines(Launches)[^1]);
    });

    [Fact]
    public Task Armed_it_installs_once_the_cash_is_closed() => Run(async (app, lifetime) =>
    {
        // The short poll lets the armed service notice the closed cash quickly, and the
        // command-line option given to Run sets the initial delay to zero so the update is found
        // at once.
        app.Get<AppUpdateService>().ArmedPollInterval = TimeSpan.FromMilliseconds(50);
        await app.SignInAsync();
        await OpenSessionAsync(app);
        var updates = app.Get<UpdatesViewModel>();
        await AppHarness.Until(() => updates.IsReady);
        // With the cash open, arming the update must not shut the app down yet.
        Assert.True(updates.CashOpen);
        updates.ToggleApplyAtCashCloseCommand.Execute(null);
        await AppHarness.Until(() => updates.ApplyAtCashClose);
        Assert.Equal(0, lifetime.Shutdowns);

        var launches = LaunchCount();
        var cash = app.Get<ICashRegister>();
        // Closing the cash is the condition the armed service polls for.
        await cash.CloseAsync("usr_ana", 10_000);
        await AppHarness.Until(() => lifetime.Shutdowns == 1 && LaunchCount() > launches);
        // The launch arguments must not include --norestart.
        Assert.DoesNotContain("--norestart", File.ReadAllLines(Launches)[^1]);
    }, "--Pos:Updates:InitialDelaySeconds=0");

    [Fact]
    public Task The_safety_gate_names_an_open_dialog_a_ticket_in_progress_pending_uploads_and_an_open_cash() => Run(async (app, _) =>
    {
        var sale = await app.SignInAsync();
        var updates = app.Get<AppUpdateService>();
        // Right after sign-in nothing blocks applying.
        Assert.True((await updates.GetBlockersAsync()).CanApply);

        await OpenSessionAsync(app);
        await OutboxEmptyAsync(app);
        // With uploads done, requireCashClosed adds exactly one reason, the open cash.
        var closed = await updates.GetBlockersAsync(requireCashClosed: true);
        Assert.Equal((true, "La caja sigue abierta: se actualizará al cerrarla."), (closed.CashOpen, Assert.Single(closed.Reasons)));

        // An unanswered confirm dialog stays open as a blocker; it is cancelled at the end so that
        // this task completes.
        var asking = app.Overlay.ConfirmAsync("Pregunta", "¿Seguro?");
        await AddAsync(sale, "Caña");
        // With the server stopped, the cash movement stays queued, which produces the
        // pending-uploads reason.
        await app.Server.App.StopAsync();
        await app.Get<ICashRegister>().AddMovementAsync("usr_ana", CashMovementDirection.In, 500, "Cambio");
        var blockers = await updates.GetBlockersAsync();
        // Reasons come in order: open dialog, sale in progress, then pending uploads. Without
        // requireCashClosed the open cash is not listed.
        Assert.Equal(3, blockers.Reasons.Count);
        Assert.Contains("ventana abierta", blockers.Reasons[0]);
        Assert.Contains("venta en curso", blockers.Reasons[1]);
        Assert.Contains("sin subir", blockers.Reasons[2]);
        // No update has been downloaded in this test, and ApplyNowAsync reports exactly that.
        Assert.Equal("No hay ninguna actualización descargada.", (await updates.ApplyNowAsync()).Message);
        app.Overlay.CancelTop();
        await asking;
    });

    [Fact]
    public Task A_server_that_asks_for_a_newer_version_turns_the_badge_red_and_says_so() => Run(async (app, _) =>
    {
        // The server asks for a minimum version far above the one this process reports.
        app.Server.State.MinAppVersion = "99.0";
        await app.SignInAsync();
        // Sending the heartbeat now delivers the server's minimum version to the app.
        await app.Get<HeartbeatService>().SendAsync(CancellationToken.None);
        var updates = app.Get<UpdatesViewModel>();
        await AppHarness.Until(() => updates.IsOutdated);
        Assert.Equal(("Actualiza el TPV", true), (updates.BadgeText, updates.BadgeIsDanger));
        Assert.Contains("pide al menos la 99.0", updates.OutdatedText);
        Assert.Equal("Servidor: mínima 99.0", updates.ServerVersionsText);
        Assert.Contains(app.Overlay.Toasts, t => t.Kind == ToastKind.Warning && t.Message.StartsWith("Versión del TPV antigua", StringComparison.Ordinal));
    });
}
