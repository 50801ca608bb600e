/*
 * Covers start-up, pairing, sign-in and the shell through AppHarness.Run. Each test reaches the
 * state it needs through the harness: StartAsync for a bare start, PairAsync for a paired till on
 * Login, SignInAsync for a signed-in sale page, and RestartAsync to start again on the same data.
 * Tests then drive view models and shell commands directly. They wait with Until polls, or run
 * pending Dispatcher jobs before inspecting the window's controls and texts. Some tests change the
 * test server through StubAsync or by stopping it, and the address or printer settings through
 * their services, to reach offline, revoked or failing states.
 */
using System.Security.Cryptography;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ElbeVio.Pos.App.Controls;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.App.ViewModels;
using ElbeVio.Pos.Data.Storage;
using ElbeVio.Pos.Printing;
using ElbeVio.Pos.Sync;
using ElbeVio.Pos.Tests.App.TicketsCash;
using ElbeVio.Pos.Tests.Sync;
using static ElbeVio.Pos.Tests.App.AppHarness;
using Program = ElbeVio.Pos.App.Program;

namespace ElbeVio.Pos.Tests.App.Shell;

/// <summary>Start, pairing, sign-in and the shell, through the program's own host.</summary>
public sealed class ShellTests
{
    [Fact]
    public Task Start_shows_a_failure_Retry_repeats_it_and_a_second_start_on_the_same_data_exits_with_2() => Run(async app =>
    {
        // A database left without its key: the start stops with the reason.
        Directory.CreateDirectory(app.DataDirectory);
        // Random bytes at the database path cannot be opened, so the start stops on the startup
        // page and shows the reason.
        var db = Path.Combine(app.DataDirectory, "pos.db");
        await File.WriteAllBytesAsync(db, RandomNumberGenerator.GetBytes(4096));
        await app.StartAsync();
        var startup = Assert.IsType<StartupViewModel>(app.Page);
        Assert.StartsWith("No se pudo abrir la base de datos local", startup.Error);

        // Once the file is gone, Retry starts fresh and lands on Pairing, unpaired.
        File.Delete(db);
        await startup.RetryCommand.ExecuteAsync(null);
        Assert.IsType<PairingViewModel>(app.Page);
        Assert.Equal(ConnectionState.Unpaired, app.Get<ISyncStatus>().Current.Connection);

        // While this host holds the data, a second Program.Main with the same arguments returns
        // exit code 2 instead of starting.
        Assert.Equal(2, Program.Main([.. app.Args]));
        // The first instance still works after the second start was refused.
        await app.PairAsync();
    });

    [Fact]
    public Task A_paired_till_starts_on_Login_with_the_cart_left_by_a_crash_parked_as_recovered() => Run(async app =>
    {
        var sale = await app.SignInAsync();
        // The search is typed, and once it has a single match, submitting adds that product as the
        // first line.
        sale.TypeSearch("Caña");
        await Until(() => sale.SingleSearchResult is not null);
        await sale.SubmitSearchAsync();
        Assert.Single(sale.Lines);
        // Every change is backed up: a second caña, and a line added and removed again.
        sale.Lines[0].IncrementCommand.Execute(null);
        await Till.AddAsync(sale, "Flan");
        sale.Lines[1].RemoveCommand.Execute(null);
        // Flush writes the backup out before the restart, in the state a crash would leave behind.
        await app.Get<CartBackupService>().FlushAsync();

        // The restart uses the same data: the paired till opens on Login, and the backed-up cart
        // becomes one parked ticket.
        await app.RestartAsync();
        Assert.IsType<LoginViewModel>(app.Page);
        var parked = Assert.Single(await app.Get<ParkedTickets>().ListAsync());
        // Two cañas remain because the flan line was removed, and their total is 500 cents.
        Assert.Equal((ICartBackupStore.RecoveredLabel, 2, 500L), (parked.Label, parked.ItemCount, parked.TotalCents));
    });

    [Fact]
    public Task Pairing_refuses_a_wrong_code_and_the_right_one_stores_the_till_and_leads_to_Login() => Run(async app =>
    {
        await app.StartAsync();
        var pairing = Assert.IsType<PairingViewModel>(app.Page);
        // Navigation stays hidden until someone signs in.
        Assert.False(app.Shell.IsNavVisible);

        // A full code is submitted as it is typed, with no OK press, and a wrong code clears the
        // entry.
        pairing.Code.TypeText("135790");
        await Until(() => pairing.Error is not null);
        Assert.StartsWith("Código incorrecto o caducado", pairing.Error);
        Assert.True(pairing.Code.IsEmpty);

        // The right code stores the device, downloads the catalog and moves on to Login.
        pairing.Code.TypeText(app.Server.PairingCode);
        var login = await app.PageAsync<LoginViewModel>();
        var device = await app.Get<IDeviceStore>().GetAsync();
        Assert.Equal(("term_1", "A1"), (device.TerminalId, device.SeriesCode));
        Assert.Contains((await app.Get<ICatalogService>().GetLocalAsync())!.Products, p => p.Id == "prd_cana");
        // Users fill in asynchronously after Login appears.
        await Until(() => login.Users.Count > 0);
        Assert.Equal("Casa Elbe", login.RestaurantName);
        // The toast tells it, and goes on a tap.
        var toast = Assert.Single(app.Overlay.Toasts);
        Assert.Equal("Equipo emparejado: Caja 1 · Casa Elbe", toast.Message);
        toast.DismissCommand.Execute(null);
        Assert.Empty(app.Overlay.Toasts);
    });

    [Fact]
    public Task The_advanced_panel_refuses_an_unparsable_address_and_a_saved_one_is_used_without_restart() => Run(async app =>
    {
        await app.StartAsync();
        var pairing = Assert.IsType<PairingViewModel>(app.Page);
        pairing.ToggleAdvancedCommand.Execute(null);
        // An ftp scheme is refused with an error.
        pairing.ServerUrlText = "ftp://caja";
        pairing.SaveServerCommand.Execute(null);
        Assert.StartsWith("Dirección no válida", pairing.ServerUrlError);

        // DeadAddress gives an address nothing listens on; a bare host:port is accepted and saved.
        var dead = SyncHost.DeadAddress();
        pairing.ServerUrlText = "127.0.0.1:" + dead.Port;
        pairing.SaveServerCommand.Execute(null);
        Assert.Null(pairing.ServerUrlError);
        // The saved address is used at once, so pairing now fails on the connection rather than on
        // the code.
        Assert.Equal(dead, app.Get<ServerAddressStore>().Load());
        pairing.Code.TypeText(app.Server.PairingCode);
        await Until(() => pairing.Error is not null);
        Assert.StartsWith("No hay conexión con el servidor", pairing.Error);

        // Reopening the panel and saving the live address lets pairing succeed in the same run.
        pairing.ToggleAdvancedCommand.Execute(null);
        pairing.ServerUrlText = app.Server.BaseUrl;
        pairing.SaveServerCommand.Execute(null);
        pairing.Code.TypeText(app.Server.PairingCode);
        await app.PageAsync<LoginViewModel>();
    });

    [Fact]
    public Task Sign_in_refuses_wrong_PINs_locks_the_keypad_after_five_and_Switch_user_signs_out() => Run(async app =>
    {
        var login = await app.PairAsync();
        var window = app.ShowWindow();
        // The tiles come from the catalog: active users with access to the till, by name.
        Assert.Equal(["Ana Ruiz", "Luis Gómez", "Marta Vidal"], login.Users.Select(u => u.Name));
        // The sale page's text is absent before sign-in.
        Assert.DoesNotContain("Venta", Texts(window));

        // The second user tile is the one that receives the wrong PINs.
        login.Users[1].SelectCommand.Execute(null);
        // Five wrong PINs in a row: the first reports four tries left, and the fifth locks the
        // keypad for 30 seconds.
        for (var attempt = 1; attempt <= 5; attempt++)
        {
            login.Pin.TypeText("9999");
            login.Pin.Press("ok");
            await Until(() => !login.IsBusy);
            if (attempt == 1) Assert.Equal("PIN incorrecto. Te quedan 4 intentos.", login.Error);
        }
        Assert.True(login.IsLocked);
        Assert.StartsWith("Demasiados intentos. Espera 30 s", login.LockText);
        // Pending UI jobs run first, so the view has applied the lock before the keypad control is
        // inspected.
        Dispatcher.UIThread.RunJobs();
        Assert.False(window.GetVisualDescendants().OfType<NumericKeypad>().Single().IsEnabled);
        // A PIN entered during the lock has no effect, and Login stays.
        login.Pin.TypeText("2345");
        login.Pin.Press("ok");
        Assert.IsType<LoginViewModel>(app.Page);

        // Another user is not locked out.
        await app.SignInAsync("usr_marta", "3456");
        // Pending UI jobs run so that the window's texts show the sale page.
        Dispatcher.UIThread.RunJobs();
        Assert.Contains("Venta", Texts(window));
        Assert.Equal("Marta Vidal", app.Shell.StatusBar.UserName);

        // Switch user signs out, leaving no current user and no navigation.
        app.Shell.SwitchUserCommand.Execute(null);
        await app.PageAsync<LoginViewModel>();
        Assert.Null(app.Get<PosSession>().CurrentUser);
        Assert.False(app.Shell.IsNavVisible);
    });

    [Fact]
    public Task The_status_bar_follows_the_connection_pending_uploads_the_printer_and_a_WhatsApp_handoff() => Run(async app =>
    {
        // A short outbox poll lets the connection text and the pending count follow changes
        // quickly.
        app.Get<PosSyncOptions>().OutboxPollInterval = TimeSpan.FromMilliseconds(200);
        await app.SignInAsync();
        var bar = app.Shell.StatusBar;
        await Until(() => bar.ConnectionText == "En línea");

        var server = app.Get<ServerAddress>();
        var live = server.Current;
        // With the address pointing nowhere, the opened session stays pending and the bar shows
        // offline.
        server.Change(SyncHost.DeadAddress());
        await Till.OpenSessionAsync(app);
        await Until(() => bar.ConnectionText == "Sin conexión" && bar.PendingShortText == "1 pendiente");
        // Once the live address is restored, the queued upload goes out and the bar clears.
        server.Change(live);
        await Until(() => bar.ConnectionText == "En línea" && !bar.HasPending);

        var printers = app.Get<IPrinterSettingsStore>();
        var port = SyncHost.DeadAddress().Port;
        // A network printer on a dead port makes the test print fail, and that failure flags the
        // printer in the bar.
        await printers.SaveAsync((await printers.GetAsync()) with { Kind = PrinterTransportKind.Network, Host = "127.0.0.1", Port = port });
        Assert.False((await app.Get<ReceiptPrinter>().PrintTestAsync()).Ok);
        await Until(() => bar.PrinterProblem);
        Assert.Equal("Impresora con error", bar.PrinterText);

        // A WhatsApp order sent through the server raises the notice and plays the alert sound
        // once.
        await app.StubAsync("orders", """{"channel":"whatsapp","type":"TAKEAWAY","customerName":"Marisa","lines":[{"productId":"prd_bravas","quantity":1}]}""");
        await Until(() => app.Shell.IsWhatsappNoticeVisible);
        Assert.Equal("Un cliente de WhatsApp necesita a una persona", app.Shell.WhatsappNotice.Title);
        Assert.Equal(1, app.Get<SystemAlertSound>().Plays);
        app.Shell.WhatsappNotice.DismissCommand.Execute(null);
        Assert.False(app.Shell.IsWhatsappNoticeVisible);
    });

    [Fact]
    public Task A_revoked_till_returns_to_Pairing_keeps_its_uploads_and_pairing_again_needs_a_managers_PIN() => Run(async app =>
    {
        // No event stream and no timed pass: the upload below is what meets the revocation.
        var sync = app.Get<PosSyncOptions>();
        sync.StreamReconnectDelay = sync.OutboxPollInterval = TimeSpan.FromMinutes(10);
        await app.SignInAsync();
        await Till.OpenSessionAsync(app);
        // The server is set to revoke this device, and the manual sync that follows meets the
        // revocation.
        await app.StubAsync("devices/revoke");
        var engine = app.Get<ISyncEngine>();
        var outbox = app.Get<IOutboxStatus>();
        await engine.SyncNowAsync();

        var pairing = await app.PageAsync<PairingViewModel>();
        Assert.Null(app.Get<PosSession>().CurrentUser);
        Assert.Equal("El panel ha revocado este equipo. Vuelve a emparejarlo con un código nuevo.", pairing.Notice);
        // The queued upload is kept after the revocation, as the counts show.
        Assert.Equal(new OutboxCounts(0, 1, 0, 0), await outbox.GetCountsAsync());

        pairing.Code.TypeText(app.Server.PairingCode);
        // Pairing again is refused while uploads wait, until a manager forces it.
        await Until(() => pairing.CanForce);
        Assert.Contains("sin subir al servidor", pairing.Error);
        pairing.StartForceCommand.Execute(null);
        // A PIN of a user who is not a manager of this device is refused; the next PIN belongs to
        // a manager.
        pairing.ManagerPin.TypeText("2345");
        await pairing.ConfirmForceCommand.ExecuteAsync(null);
        Assert.Equal("Ese PIN no es de un encargado de este equipo.", pairing.ForceError);
        pairing.ManagerPin.TypeText("1234");
        await pairing.ConfirmForceCommand.ExecuteAsync(null);
        await app.PageAsync<LoginViewModel>();
        // The new pairing sends what was waiting.
        await Until(async () => { await engine.SyncNowAsync(); return (await outbox.GetCountsAsync()).Pending == 0; }, seconds: 30);
    });
}
