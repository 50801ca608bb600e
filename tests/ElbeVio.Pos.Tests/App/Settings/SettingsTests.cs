/*
 * Drives the settings pages end to end through AppHarness. Each test signs in, opens Settings from
 * the shell, waits for the page's first asynchronous load and then switches to one page. It then
 * works the SettingsViewModel the way the screen would: picks are made with SettingsViewModel.Pick
 * and commands are executed directly. Results are checked in the saved stores, the printed output,
 * toasts, the shell's current page, or a fresh PosPreferences read from the same data directory.
 * The wait in SettingsAsync stops a test from acting on a page that is not yet filled.
 */
using Avalonia;
using Avalonia.Styling;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.App.ViewModels;
using ElbeVio.Pos.Data.Storage;
using ElbeVio.Pos.Printing;
using ElbeVio.Pos.Sync;
using static ElbeVio.Pos.Tests.App.TicketsCash.Till;

namespace ElbeVio.Pos.Tests.App.Settings;

/// <summary>Settings: printer, display, catalog and device pages, through the program's own host.</summary>
public sealed class SettingsTests
{
    /// <summary>
    /// Opens Settings and returns its view model on the requested page, where page is the key that
    /// ShowPageCommand takes, such as "Printer", "Display", "Catalog" or "Device".
    /// </summary>
    private static async Task<SettingsViewModel> SettingsAsync(AppHarness app, string page)
    {
        app.Shell.GoSettingsCommand.Execute(null);
        var settings = await app.PageAsync<SettingsViewModel>();
        // Waits until the terminal rows are filled and no receipt preview is still rendering, so
        // later preview and page assertions start from a settled state.
        await AppHarness.Until(() => settings.TerminalRows.Count > 0 && !settings.IsPreviewPending);
        settings.ShowPageCommand.Execute(page);
        return settings;
    }

    /// <summary>
    /// Message of the newest toast; indexing with ^1 throws if no toast has been shown.
    /// </summary>
    private static string LastToast(AppHarness app) => app.Overlay.Toasts[^1].Message;

    [Fact]
    public Task Printer_is_saved_test_printed_with_its_follow_up_and_opens_the_drawer() => AppHarness.Run(async app =>
    {
        await app.SignInAsync();
        var settings = await SettingsAsync(app, "Printer");
        // With nothing configured the transport kind is File, and no Windows printers are listed
        // on the host running the tests.
        Assert.True(settings.IsFileKind);
        Assert.Empty(settings.WindowsPrinters);

        SettingsViewModel.Pick(settings.Papers, "Mm58");
        settings.ToggleQrCommand.Execute(null);
        // The saved PrintQr below is false, so this toggle turns QR printing off, and that state
        // raises a warning naming VERI*FACTU.
        Assert.Contains("VERI*FACTU", settings.QrWarning);
        SettingsViewModel.Pick(settings.ColumnChoices, "32");
        // The preview is rendered on demand, and its caption follows the 32-column choice picked
        // just above.
        await settings.RefreshPreviewAsync();
        Assert.True(settings.HasPreview);
        Assert.Contains("32 columnas", settings.PreviewCaption);
        await settings.SaveCommand.ExecuteAsync(null);
        var saved = await app.Get<IPrinterSettingsStore>().GetAsync();
        // Compares the saved record as one tuple, so a mismatch shows all four fields at once.
        Assert.Equal((PrinterTransportKind.File, PaperWidth.Mm58, false, 32), (saved.Kind, saved.Paper, saved.PrintQr, saved.Columns));
        // Reset clears the explicit column count in the view model; the store is not read again
        // here.
        settings.ResetAdvancedCommand.Execute(null);
        Assert.Null(settings.Columns);

        // The test page, then "No": the next print mode is offered, tried and asked about again.
        await settings.TestPrintCommand.ExecuteAsync(null);
        // Exactly one test page exists so far, and it carries the 58 mm paper just saved.
        Assert.Contains("Papel: 58 mm", Assert.Single(Prints(app, "prueba")));
        Assert.True(settings.IsWizardAsking);
        // Answering No makes the wizard offer the next print mode, which here is EscPosImage.
        settings.WizardNoCommand.Execute(null);
        Assert.Equal(PrintMode.EscPosImage, settings.SuggestedMode);
        // Accepting stores the suggested mode and prints a second test page in it, after which the
        // wizard asks again.
        await settings.WizardAcceptCommand.ExecuteAsync(null);
        Assert.Equal(PrintMode.EscPosImage, (await app.Get<IPrinterSettingsStore>().GetAsync()).Mode);
        Assert.Contains("Tipo de impresión: Imagen", Prints(app, "prueba")[1]);
        Assert.True(settings.IsWizardAsking);
        settings.WizardYesCommand.Execute(null);
        Assert.False(settings.IsWizardOpen);

        // With the File transport, opening the drawer reports success in PrinterMessage.
        await settings.OpenDrawerCommand.ExecuteAsync(null);
        Assert.Equal("Cajón abierto.", settings.PrinterMessage);
    });

    [Fact]
    public Task A_network_printer_needs_a_host_and_a_port_from_1_to_65535_and_Windows_a_printer() => AppHarness.Run(async app =>
    {
        await app.SignInAsync();
        var settings = await SettingsAsync(app, "Printer");
        SettingsViewModel.Pick(settings.Kinds, "Network");
        // Once Network is the transport, the Windows driver print mode is no longer offered.
        Assert.False(settings.PrintModes.Single(m => m.Mode == PrintMode.WindowsDriver).IsAvailable);

        // Each case breaks one rule: an empty host, port 0, a port above 65535, a non-numeric port
        // and a negative port. Every save must end in an error, and the host:port text labels the
        // failing case.
        foreach (var (host, port) in new[] { ("", "9100"), ("127.0.0.1", "0"), ("127.0.0.1", "65536"), ("127.0.0.1", "91a"), ("127.0.0.1", "-1") })
        {
            settings.Host = host;
            settings.PortText = port;
            await settings.SaveCommand.ExecuteAsync(null);
            Assert.True(settings.PrinterMessageIsError, host + ":" + port);
        }
        // A spooler with no Windows printer chosen is refused. The stored kind is still File, so
        // none of the refused saves above wrote anything.
        SettingsViewModel.Pick(settings.Kinds, "WindowsSpooler");
        await settings.SaveCommand.ExecuteAsync(null);
        Assert.Equal("Elige la impresora de Windows.", settings.PrinterMessage);
        Assert.Equal(PrinterTransportKind.File, (await app.Get<IPrinterSettingsStore>().GetAsync()).Kind);

        SettingsViewModel.Pick(settings.Kinds, "Network");
        // Surrounding spaces are trimmed before saving, and 65535 is the highest port accepted.
        settings.Host = " 127.0.0.1 ";
        settings.PortText = "65535";
        await settings.SaveCommand.ExecuteAsync(null);
        var saved = await app.Get<IPrinterSettingsStore>().GetAsync();
        Assert.Equal((PrinterTransportKind.Network, "127.0.0.1", 65535), (saved.Kind, saved.Host, saved.Port));
    });

    [Fact]
    public Task Display_choices_apply_at_once_are_saved_and_come_back_at_the_next_start() => AppHarness.Run(async app =>
    {
        await app.SignInAsync();
        // A 1366 by 768 window is too narrow for the orders column, which the first toggle below
        // relies on.
        app.ShowWindow(1366, 768);
        var settings = await SettingsAsync(app, "Display");
        var display = app.Get<DisplaySettings>();

        // Picks take effect at once, before any save: both the Avalonia theme and DisplaySettings
        // change right away.
        SettingsViewModel.Pick(settings.Themes, "Dark");
        Assert.Equal(ThemeVariant.Dark, Application.Current!.ActualThemeVariant);
        Assert.True(display.IsDark);
        SettingsViewModel.Pick(settings.Scales, "125");
        // The scale key "125" becomes a factor of 1.25.
        Assert.Equal(1.25, display.UiScale);
        SettingsViewModel.Pick(settings.TicketSides, "left");
        SettingsViewModel.Pick(settings.TileSizes, "Large");
        settings.ToggleImagesCommand.Execute(null);
        settings.SelectCatalogViewCommand.Execute("Tabs");
        settings.ToggleReturnAfterAddCommand.Execute(null);
        settings.ToggleOrderSoundCommand.Execute(null);
        settings.TogglePrintOnChargeCommand.Execute(null);

        // The orders column only fits a wide window.
        settings.ToggleOrdersPanelCommand.Execute(null);
        // The window is too narrow, so the toggle is refused with a warning toast.
        Assert.Equal(ToastKind.Warning, app.Overlay.Toasts[^1].Kind);
        app.ShowWindow(1920, 1080);
        Assert.True(settings.CanShowOrdersPanel);
        // At 1920 by 1080 the same toggle turns the panel on.
        settings.ToggleOrdersPanelCommand.Execute(null);

        // A fresh PosPreferences reads the same data directory the next start would, so every
        // choice must already be on disk.
        var again = new PosPreferences(new PosAppOptions { DataDirectory = app.DataDirectory });
        Assert.Equal(
            (ThemeMode.Dark, 125, true, ProductTileSize.Large, false, CatalogView.Tabs, true, false, false, true),
            (again.Theme, again.UiScalePercent, again.TicketOnLeft, again.TileSize, again.ShowProductImages, again.CatalogView,
                again.ReturnToCategoriesAfterAdd, again.NewOrderSound, again.PrintReceiptOnCharge, again.ShowOrdersPanel));
        // Returns to the light theme because Application.Current is process-wide and outlives this
        // test.
        SettingsViewModel.Pick(settings.Themes, "Light");
    });

    [Fact]
    public Task Catalog_warns_after_the_chosen_hours_refreshes_from_the_server_and_downloads_the_images() => AppHarness.Run(async app =>
    {
        await app.SignInAsync();
        var settings = await SettingsAsync(app, "Catalog");
        // The staleness threshold is written as soon as it is picked.
        SettingsViewModel.Pick(settings.StaleHours, "4");
        Assert.Equal(4, new PosPreferences(new PosAppOptions { DataDirectory = app.DataDirectory }).CatalogStaleHours);

        // The server now answers 300 cents for prd_cana, and the refresh must bring that price
        // into the local catalog.
        await app.StubAsync("products/prd_cana/price", """{"priceCents":300}""");
        await settings.RefreshCatalogCommand.ExecuteAsync(null);
        Assert.Equal(ToastKind.Success, app.Overlay.Toasts[^1].Kind);
        Assert.Equal(300, (await app.Get<ICatalogService>().GetLocalAsync())!.Products.Single(p => p.Id == "prd_cana").PriceCents);

        await settings.DownloadImagesCommand.ExecuteAsync(null);
        Assert.StartsWith("Imágenes al día", LastToast(app));
        // The images status starts with the count of stored images.
        Assert.StartsWith("15 imágenes guardadas", settings.ImagesStatusText);
    });

    [Fact]
    public Task Device_shows_the_till_syncs_now_and_unpairs_back_to_Pairing() => AppHarness.Run(async app =>
    {
        await app.SignInAsync();
        var settings = await SettingsAsync(app, "Device");
        // SummaryRow is compared by value, so each expected row must match its label, its value
        // and any flag exactly.
        Assert.Contains(new SummaryRow("Terminal", "Caja 1 (A1)", true), settings.TerminalRows);
        // The server row shows the base URL without its trailing slash.
        Assert.Contains(new SummaryRow("Servidor", app.Server.BaseUrl.TrimEnd('/')), settings.TerminalRows);
        Assert.Contains(new SummaryRow("Base local", "Cifrada (SQLCipher)"), settings.TerminalRows);
        Assert.Contains(settings.TerminalRows, r => r.Label == "Versión");
        // Nothing waits to upload before the session opens.
        Assert.Contains(new SummaryRow("Ventas pendientes de subir", "0"), settings.SyncRows);

        // Opening a cash session queues an upload; the manual sync sends it and OutboxEmptyAsync
        // confirms the outbox is empty.
        await OpenSessionAsync(app);
        await settings.SyncNowCommand.ExecuteAsync(null);
        Assert.Equal("Sincronización terminada", LastToast(app));
        await OutboxEmptyAsync(app);

        // Unpairing asks for confirmation, so the command is started first, the dialog is accepted
        // with OkAsync, and then the task is awaited.
        var unpairing = settings.UnpairCommand.ExecuteAsync(null);
        await OkAsync(app);
        await unpairing;
        Assert.IsType<PairingViewModel>(app.Page);
        // The device record is gone and the shell is back on Pairing.
        Assert.Null(await app.Get<IDeviceStore>().GetAsync());
    });

    [Fact]
    public Task Unpairing_is_refused_while_uploads_are_pending_and_to_users_without_the_permission() => AppHarness.Run(async app =>
    {
        // This user lacks the unpair permission, so CanUnpair is false and the command ends after
        // one dialog is dismissed.
        await app.SignInAsync("usr_luis", "2345");
        var settings = await SettingsAsync(app, "Device");
        Assert.False(settings.CanUnpair);
        var refused = settings.UnpairCommand.ExecuteAsync(null);
        await OkAsync(app);
        await refused;

        app.Shell.SwitchUserCommand.Execute(null);
        await app.SignInAsync();
        settings = await SettingsAsync(app, "Device");
        // With the server stopped, the session opened below cannot upload, so pending cash builds
        // up; the wait allows up to 30 seconds.
        await app.Server.App.StopAsync();
        await OpenSessionAsync(app);
        await AppHarness.Until(() => app.Get<ISyncStatus>().Current.PendingCash > 0, 30);
        var unpairing = settings.UnpairCommand.ExecuteAsync(null);
        // The confirmation names the uploads still waiting. Even after OK the device stays paired
        // and Settings stays open.
        Assert.Contains("sin subir", (await app.DialogAsync<ConfirmDialogViewModel>()).Message);
        await OkAsync(app);
        await unpairing;
        Assert.NotNull(await app.Get<IDeviceStore>().GetAsync());
        Assert.IsType<SettingsViewModel>(app.Page);
    });
}
