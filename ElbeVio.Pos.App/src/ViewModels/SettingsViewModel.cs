/*
 * Backs the settings screen. It covers the receipt printer (with a live preview and a
 * troubleshooting wizard), the look of the sale screen, catalog images, read-only terminal and
 * sync summaries, and unpairing. The constructor builds every choice list, and OnNavigatedToAsync
 * fills the screen from the stored printer settings, the paired device and the current sync
 * snapshot. Printer edits stay on screen until ComposeSettings and WithPrinterExtras turn them
 * into a PrinterSettings record; BuildSettings validates it before each save, test print or drawer
 * opening. Preference toggles change the shared PosPreferences and persist it at once through
 * SavePreferences. The change hooks at the end redraw the preview, except while _loadingPrinter is
 * set.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using ElbeVio.Pos.App.Navigation;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.App.Services.Updates;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Permissions;
using ElbeVio.Pos.Data.Storage;
using ElbeVio.Pos.Printing;
using ElbeVio.Pos.Printing.Windows;
using ElbeVio.Pos.Sync;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Linq;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>
/// Ajustes de la impresora, de la pantalla, del terminal y de la sincronización.
/// Aquí también se desempareja el terminal.
/// </summary>
public sealed partial class SettingsViewModel : ViewModelBase, INavigationAware, ISectionPage
{
    /// <summary>
    /// Formats dates, the UI scale factor and lowercased tile labels the Spanish way, so decimals
    /// use a comma (for example 1,25).
    /// </summary>
    private static readonly CultureInfo Spanish = CultureInfo.GetCultureInfo("es-ES");

    private readonly IPrinterSettingsStore _printerSettings;
    private readonly IPrinterDiscovery _discovery;
    private readonly IReceiptPrinter _printer;
    private readonly IDeviceStore _devices;
    private readonly ISyncStatus _sync;
    private readonly ISyncEngine _engine;
    private readonly PosSession _session;
    private readonly IOverlayService _overlay;
    private readonly INavigationService _navigation;
    private readonly ServerAddress _server;
    private readonly IPosDatabase _database;
    private readonly IEventLog _log;
    private readonly TimeProvider _clock;
    private readonly ICatalogService _catalog;
    private readonly IPairingService _pairing;
    private readonly IAlertSound _sound;
    /// <summary>
    /// Optional: when no image cache is supplied, the image status shows a generic sentence and
    /// DownloadImagesAsync returns without doing anything.
    /// </summary>
    private CatalogImageCache? _images;

    public SettingsViewModel(
        IPrinterSettingsStore printerSettings,
        IPrinterDiscovery discovery,
        IReceiptPrinter printer,
        IDeviceStore devices,
        ISyncStatus sync,
        ISyncEngine engine,
        PosSession session,
        IOverlayService overlay,
        INavigationService navigation,
        ServerAddress server,
        IPosDatabase database,
        IEventLog log,
        TimeProvider clock,
        ICatalogService catalog,
        IPairingService pairing,
        PosPreferences preferences,
        IAlertSound sound,
        CatalogImageCache? images = null,
        UpdatesViewModel? updates = null,
        DisplaySettings? display = null,
        CatalogFreshness? freshness = null,
        ITicketPreview? ticketPreview = null,
        IPrinterDiagnostics? printerDiagnostics = null,
        PrintingOptions? printingOptions = null)
    {
        // Must be assigned before InitDisplay, which reads Preferences.Theme, UiScalePercent,
        // TicketOnLeft and CatalogStaleHours to mark the current choices.
        Preferences = preferences;
        InitDisplay(display, freshness);
        Updates = updates;
        _images = images;
        _sound = sound;
        _catalog = catalog;
        _pairing = pairing;
        _printerSettings = printerSettings;
        _discovery = discovery;
        _printer = printer;
        _devices = devices;
        _sync = sync;
        _engine = engine;
        _session = session;
        _overlay = overlay;
        _navigation = navigation;
        _server = server;
        _database = database;
        _log = log;
        _clock = clock;
        // Each value is the enum member name, so SelectKind can parse it back and LoadPrinterAsync
        // can match it against settings.Kind.ToString(). Nothing is marked here; the stored kind
        // is marked on navigation.
        Kinds =
        [
            new("Windows", nameof(PrinterTransportKind.WindowsSpooler), SelectKind),
            new("Red (IP)", nameof(PrinterTransportKind.Network), SelectKind),
            new("Archivo", nameof(PrinterTransportKind.File), SelectKind),
        ];
        // Same scheme as Kinds: the values are PaperWidth names, matched against
        // settings.Paper.ToString() when loading and parsed back in SelectPaper.
        Papers =
        [
            new("80 mm", nameof(PaperWidth.Mm80), SelectPaper),
            new("58 mm", nameof(PaperWidth.Mm58), SelectPaper),
        ];
        // InitPrinter fills the print-mode, column, pulse and preview lists and sets the default
        // advanced values. InitPages runs last because it reads Updates, which is assigned
        // earlier.
        InitPrinter(ticketPreview, printerDiagnostics, printingOptions);
        InitPages();
    }

    /// <summary>La sección a la que pertenece esta página.</summary>
    public PosSection Section => PosSection.Settings;

    /// <summary>La sección de mantenimiento: comprobar y aplicar actualizaciones.</summary>
    public UpdatesViewModel? Updates { get; }

    public IReadOnlyList<ChoiceViewModel> Kinds { get; }
    public IReadOnlyList<ChoiceViewModel> Papers { get; }

    /// <summary>
    /// Starts as File until stored settings load. Every change raises the three Is*Kind flags and
    /// runs OnKindChanged, which updates mode availability, driver info and the preview.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsWindowsKind), nameof(IsNetworkKind), nameof(IsFileKind))]
    public partial PrinterTransportKind Kind { get; private set; } = PrinterTransportKind.File;

    public bool IsWindowsKind => Kind == PrinterTransportKind.WindowsSpooler;

    public bool IsNetworkKind => Kind == PrinterTransportKind.Network;

    public bool IsFileKind => Kind == PrinterTransportKind.File;

    /// <summary>Las impresoras instaladas en Windows.</summary>
    public ObservableCollection<ChoiceViewModel> WindowsPrinters { get; } = [];

    public bool HasWindowsPrinters => WindowsPrinters.Count > 0;

    /// <summary>
    /// The empty-list message depends on the running OS, because printer discovery only yields
    /// names on Windows.
    /// </summary>
    public string NoWindowsPrintersText => OperatingSystem.IsWindows()
        ? "No hay impresoras instaladas en Windows. Instala el controlador de la impresora de tickets."
        : "La lista de impresoras de Windows solo está disponible en Windows.";

    [ObservableProperty] public partial string? WindowsPrinterName { get; private set; }

    [ObservableProperty] public partial string Host { get; set; } = string.Empty;
    /// <summary>
    /// Kept as text so that whatever the user typed can be rejected with a message in BuildSettings
    /// instead of failing on binding.
    /// </summary>
    [ObservableProperty] public partial string PortText { get; set; } = "9100";
    [ObservableProperty] public partial string FileDirectory { get; set; } = string.Empty;
    [ObservableProperty] public partial PaperWidth Paper { get; private set; } = PaperWidth.Mm80;
    [ObservableProperty] public partial bool OpenDrawerOnCash { get; set; } = true;

    /// <summary>
    /// Changing it also redraws the preview through OnPrintQrChanged and recomputes QrWarning.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(QrWarning))]
    public partial bool PrintQr { get; set; } = true;

    /// <summary>Aviso de conformidad: sin el QR tributario el ticket no es conforme cuando el envío a VERI*FACTU está activo.</summary>
    public string? QrWarning => PrintQr
        ? null
        : _verifactuActive
            ? "Atención: el envío a VERI*FACTU está activo. Sin el QR tributario el ticket NO es conforme con la normativa."
            : "Sin QR tributario. Cuando se active el envío a VERI*FACTU el ticket tiene que llevarlo para ser conforme.";

    /// <summary>
    /// Read by QrWarning. Set in OnNavigatedToAsync from the local catalog's VERI*FACTU flag, and
    /// false when there is no local catalog.
    /// </summary>
    private bool _verifactuActive;

    [ObservableProperty] public partial string? PrinterMessage { get; private set; }
    [ObservableProperty] public partial bool PrinterMessageIsError { get; private set; }
    /// <summary>
    /// While true, CanUsePrinter disables Save, TestPrint and OpenDrawer, so only one printer job
    /// runs at a time from this screen.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand), nameof(TestPrintCommand), nameof(OpenDrawerCommand))]
    public partial bool IsBusy { get; private set; }

    /// <summary>
    /// Built on first read and then reused, so later selections change IsSelected on the same
    /// instances the view is bound to.
    /// </summary>
    public IReadOnlyList<ChoiceViewModel> TileSizes => _tileSizes ??= BuildTileSizes();
    private IReadOnlyList<ChoiceViewModel>? _tileSizes;

    /// <summary>Lo que se lee en Ajustes: cuántas imágenes hay guardadas y si queda aviso.</summary>
    public string ImagesStatusText
    {
        get
        {
            // With images turned off this message wins, whatever the cache state.
            if (!Preferences.ShowProductImages)
                return "Sin imágenes: las fichas muestran el color de la categoría. Recomendado en equipos lentos.";
            if (_images is null) return "Las imágenes se guardan en este equipo y se ven también sin conexión.";
            var status = _images.Status;
            // Singular only for exactly one: Stored = 1 gives "1 imagen guardada", while 0 gives
            // "0 imágenes guardadas".
            string stored = status.Stored == 1
                ? "1 imagen guardada"
                : $"{status.Stored.ToString(CultureInfo.InvariantCulture)} imágenes guardadas";
            // A running download takes precedence over failures. Example: not running and Failed =
            // 3 gives " · 3 sin descargar (se reintenta)". With no failures the suffix is empty.
            string left = status.IsRunning ? " · descargando…"
                : status.Failed > 0
                    ? $" · {status.Failed.ToString(CultureInfo.InvariantCulture)} sin descargar (se reintenta)"
                    : string.Empty;
            return stored + " en este equipo" + left + ". Se ven también sin conexión.";
        }
    }

    public PosPreferences Preferences { get; }

    public bool IsCategoriesView => Preferences.CatalogView == CatalogView.Categories;
    public bool IsTabsView => Preferences.CatalogView == CatalogView.Tabs;

    [RelayCommand]
    private void SelectCatalogView(string? value)
    {
        // Parsing ignores case. IsDefined also rejects numeric strings such as "7", which TryParse
        // would accept. Choosing the current view does nothing and saves nothing.
        if (!Enum.TryParse<CatalogView>(value, true, out var view) || !Enum.IsDefined(view) || view == Preferences.CatalogView) return;
        Preferences.CatalogView = view;
        OnPropertyChanged(nameof(IsCategoriesView));
        OnPropertyChanged(nameof(IsTabsView));
        SavePreferences(view == CatalogView.Categories
            ? "Venta mostrará las categorías en grande."
            : "Venta mostrará las categorías en pestañas.");
    }

    [RelayCommand]
    private void ToggleReturnAfterAdd()
    {
        // Flips first and then saves, so the toast describes the new value.
        Preferences.ReturnToCategoriesAfterAdd = !Preferences.ReturnToCategoriesAfterAdd;
        SavePreferences(Preferences.ReturnToCategoriesAfterAdd
            ? "Tras añadir un producto se volverá a las categorías."
            : "Tras añadir un producto se seguirá en la categoría.");
    }

    /// <summary>Las opciones del aspecto de la pantalla.</summary>
    public IReadOnlyList<ChoiceViewModel> Themes { get; private set; } = [];
    public IReadOnlyList<ChoiceViewModel> Scales { get; private set; } = [];
    public IReadOnlyList<ChoiceViewModel> TicketSides { get; private set; } = [];
    public IReadOnlyList<ChoiceViewModel> StaleHours { get; private set; } = [];

    /// <summary>
    /// Configura el aspecto de la pantalla (`PosPreferences` + `DisplaySettings`): tema, tamaño, lado del ticket,
    /// el aviso de carta anticuada y el estado de la carta. Se llama desde el constructor.
    /// </summary>
    private void InitDisplay(DisplaySettings? display, CatalogFreshness? freshness)
    {
        _display = display;
        Freshness = freshness;

        // Values are ThemeMode names, so the current Preferences.Theme.ToString() marks the
        // matching option.
        Themes = Choices([("Claro", nameof(ThemeMode.Light)), ("Oscuro", nameof(ThemeMode.Dark)), ("Sistema", nameof(ThemeMode.System))],
            Preferences.Theme.ToString(), SelectTheme);
        // 0 = «Automático»; el resto, el porcentaje elegido a mano.
        Scales = Choices([("Auto", "0"), .. PosPreferences.UiScaleOptions.Select(p => ($"{p} %", p.ToString(CultureInfo.InvariantCulture)))],
            Preferences.UiScalePercent.ToString(CultureInfo.InvariantCulture), SelectScale);
        // The boolean preference is mapped to the two string values "left" and "right", and
        // SelectTicketSide maps them back.
        TicketSides = Choices([("Izquierda", "left"), ("Derecha", "right")], Preferences.TicketOnLeft ? "left" : "right", SelectTicketSide);
        // Values are the allowed hour counts as invariant strings. SelectStaleHours parses them
        // back with int.Parse.
        StaleHours = Choices(PosPreferences.CatalogStaleOptions.Select(h => ($"{h} h", h.ToString(CultureInfo.InvariantCulture))).ToArray(),
            Preferences.CatalogStaleHours.ToString(CultureInfo.InvariantCulture), SelectStaleHours);

        // Listening to DisplaySettings keeps the orders-panel and scale hints current when the
        // window is resized or the scale changes elsewhere.
        if (display is not null) display.PropertyChanged += OnDisplayChanged;
    }

    /// <summary>El ancho de la ventana o la escala de la interfaz han cambiado: avisa.</summary>
    private void OnDisplayChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Si la ventana se amplía (o la vuelven a hacer pequeña), hay que avisar de si cabe o no la columna
        // de pedidos.
        if (e.PropertyName is nameof(DisplaySettings.IsWideScreen) or nameof(DisplaySettings.WindowWidth))
        {
            // Both properties are computed from DisplaySettings.IsWideScreen, so they must be
            // raised by hand.
            OnPropertyChanged(nameof(CanShowOrdersPanel));
            OnPropertyChanged(nameof(OrdersPanelHint));
        }
        else if (e.PropertyName == nameof(DisplaySettings.UiScale))
        {
            OnPropertyChanged(nameof(ScaleHint));
        }
    }

    /// <summary>Las opciones de un ajuste, con la elegida marcada (p. ej. el tamaño de la venta).</summary>
    private static IReadOnlyList<ChoiceViewModel> Choices(IEnumerable<(string Label, string Value)> items, string selected, Action<ChoiceViewModel> select)
    {
        // ToList materialises the choices once. Without it, each enumeration would create new
        // ChoiceViewModel objects and the IsSelected flags set below would be lost.
        var choices = items.Select(i => new ChoiceViewModel(i.Label, i.Value, select)).ToList();
        foreach (var choice in choices) choice.IsSelected = choice.Value == selected;
        return choices;
    }

    private static void Mark(IEnumerable<ChoiceViewModel> choices, ChoiceViewModel picked)
    {
        // Compares by reference, so exactly the picked instance ends up selected even if two
        // options share a value.
        foreach (var choice in choices) choice.IsSelected = ReferenceEquals(choice, picked);
    }

    /// <summary>Elige una opción por su valor.</summary>
    public static void Pick(IReadOnlyList<ChoiceViewModel> choices, string value)
        => choices.Single(c => c.Value == value).SelectCommand.Execute(null);

    private void SelectTheme(ChoiceViewModel choice)
    {
        // Unparsable values and a re-pick of the current theme return early, so no save and no
        // toast happen.
        if (!Enum.TryParse<ThemeMode>(choice.Value, out var mode) || mode == Preferences.Theme) return;
        Mark(Themes, choice);
        Preferences.Theme = mode;
        SavePreferences(mode switch
        {
            ThemeMode.Dark => "Modo oscuro activado.",
            ThemeMode.System => "El tema sigue al del sistema.",
            _ => "Modo claro activado.",
        });
    }

    private void SelectScale(ChoiceViewModel choice)
    {
        // The values come only from the Scales list built in InitDisplay, so they always parse. 0
        // means automatic.
        int percent = int.Parse(choice.Value, CultureInfo.InvariantCulture);
        if (percent == Preferences.UiScalePercent) return;
        Mark(Scales, choice);
        Preferences.UiScalePercent = percent;
        SavePreferences(percent == 0
            ? "Tamaño de la interfaz automático."
            : $"Tamaño de la interfaz: {percent} %.");
        // Raised here as well because the hint text shows the automatic-mode explanation next to
        // the current factor.
        OnPropertyChanged(nameof(ScaleHint));
    }

    /// <summary>
    /// Example: UiScale 1.25 shows "Ahora: 1,25×". Without DisplaySettings the factor falls back to
    /// 1 and shows "1×".
    /// </summary>
    public string ScaleHint => $"Automático ajusta la pantalla a 1024×768. Ahora: {(_display?.UiScale ?? 1).ToString("0.##", Spanish)}×.";

    private void SelectTicketSide(ChoiceViewModel choice)
    {
        bool left = choice.Value == "left";
        // Re-picking the side that is already active saves nothing.
        if (left == Preferences.TicketOnLeft) return;
        Mark(TicketSides, choice);
        Preferences.TicketOnLeft = left;
        SavePreferences(left
            ? "El ticket se verá a la izquierda en Venta."
            : "El ticket se verá a la derecha en Venta.");
    }

    private void SelectStaleHours(ChoiceViewModel choice)
    {
        // Values come from CatalogStaleOptions via InitDisplay, so the parse cannot fail for
        // listed options.
        int hours = int.Parse(choice.Value, CultureInfo.InvariantCulture);
        if (hours == Preferences.CatalogStaleHours) return;
        Mark(StaleHours, choice);
        Preferences.CatalogStaleHours = hours;
        SavePreferences($"Aviso si la carta pasa {hours} h sin actualizarse.");
    }

    [RelayCommand]
    private void ToggleOrdersPanel()
    {
        // En un monitor pequeño la columna estrecha no cabe junto a la carta: no se activa por mucho que se pulse.
        if (!Preferences.ShowOrdersPanel && !CanShowOrdersPanel)
        {
            // Only switching the panel on is blocked on narrow screens; switching it off is always
            // allowed by the check above.
            _overlay.Toast("La columna de pedidos solo cabe en pantallas de 1600 px de ancho o más.", ToastKind.Warning);
            return;
        }
        Preferences.ShowOrdersPanel = !Preferences.ShowOrdersPanel;
        SavePreferences(Preferences.ShowOrdersPanel
            ? "Venta mostrará los pedidos junto al ticket."
            : "Venta ya no muestra los pedidos junto al ticket.");
    }

    [RelayCommand]
    private async Task RefreshCatalogAsync()
    {
        // Without a CatalogFreshness there is nothing to refresh and no toast is shown.
        if (Freshness is null) return;
        var (connected, message) = await Freshness.RefreshAsync();
        _overlay.Toast(message, connected ? ToastKind.Success : ToastKind.Warning);
    }

    // --- Columna de pedidos y estado de la carta ---

    private DisplaySettings? _display;

    /// <summary>Estado de la carta y aviso de carta anticuada (`PosPreferences`).</summary>
    public CatalogFreshness? Freshness { get; private set; }

    /// <summary>La columna de pedidos junto al ticket solo se ofrece en pantallas anchas: si no cabe, sale aplastada.</summary>
    public bool CanShowOrdersPanel => _display?.IsWideScreen ?? false;

    public string OrdersPanelHint => CanShowOrdersPanel
        ? "Columna estrecha con los pedidos y cuentas en curso junto al ticket."
        : "Solo en pantallas de 1600 px de ancho o más: en esta no cabe junto a la carta.";

    // --- Visibilidad opcional de los productos (para equipos lentos) ---

    /// <summary>Las fichas de la venta pueden llevar la imagen. En los equipos lentos
    /// se desactiva y se queda el color.</summary>
    [RelayCommand]
    private void ToggleImages()
    {
        Preferences.ShowProductImages = !Preferences.ShowProductImages;
        SavePreferences(Preferences.ShowProductImages
            ? "Venta mostrará las imágenes de productos y categorías."
            : "Venta mostrará las fichas sin imágenes.");
        OnPropertyChanged(nameof(ImagesStatusText));
    }

    [RelayCommand]
    private async Task DownloadImagesAsync()
    {
        // Needs both an image cache and images enabled; otherwise the command silently does
        // nothing.
        if (_images is null || !Preferences.ShowProductImages) return;
        var response = await _catalog.GetLocalAsync();
        if (response is null)
        {
            _overlay.Toast("No hay carta descargada todavía.", ToastKind.Warning);
            return;
        }
        var result = await _images.SyncAsync(response);
        OnPropertyChanged(nameof(ImagesStatusText));
        // Failed and skipped images are counted together. Example: Failed 2 and Skipped 1 give
        // "Faltan 3 imágenes" as a warning; zero of both gives "Imágenes al día" with Downloaded +
        // AlreadyStored as a success.
        _overlay.Toast(result.Failed + result.Skipped == 0
            ? $"Imágenes al día ({(result.Downloaded + result.AlreadyStored).ToString(CultureInfo.InvariantCulture)})."
            : $"Faltan {(result.Failed + result.Skipped).ToString(CultureInfo.InvariantCulture)} imágenes: se reintentará con conexión.",
            result.Failed + result.Skipped == 0 ? ToastKind.Success : ToastKind.Warning);
    }

    private IReadOnlyList<ChoiceViewModel> BuildTileSizes()
    {
        ChoiceViewModel[] sizes =
        [
            new("Compacto", nameof(ProductTileSize.Compact), SelectTileSize),
            new("Normal", nameof(ProductTileSize.Normal), SelectTileSize),
            new("Grande", nameof(ProductTileSize.Large), SelectTileSize),
        ];
        // Marks the tile size stored in Preferences by comparing enum names.
        foreach (var size in sizes) size.IsSelected = size.Value == Preferences.TileSize.ToString();
        return sizes;
    }

    private void SelectTileSize(ChoiceViewModel choice)
    {
        if (!Enum.TryParse<ProductTileSize>(choice.Value, out var size) || size == Preferences.TileSize) return;
        Preferences.TileSize = size;
        // Marks by reference, the same way Mark does, on the lazily built TileSizes list.
        foreach (var sizeChoice in TileSizes) sizeChoice.IsSelected = ReferenceEquals(sizeChoice, choice);
        // The label is lowercased with Spanish rules; "Compacto" gives "Fichas de la venta:
        // compacto.".
        SavePreferences("Fichas de la venta: " + choice.Label.ToLower(Spanish) + ".");
    }

    [RelayCommand]
    private void ToggleOrderSound()
    {
        Preferences.NewOrderSound = !Preferences.NewOrderSound;
        SavePreferences(Preferences.NewOrderSound ? "Pitido de pedidos nuevos activado." : "Pitido de pedidos nuevos desactivado.");
        // Plays the new-order sound once when it is turned on, as an audible sample.
        if (Preferences.NewOrderSound) _sound.NewOrder();
    }

    // --- Impresión automática al cobrar ---

    [RelayCommand]
    private void TogglePrintOnCharge()
    {
        Preferences.PrintReceiptOnCharge = !Preferences.PrintReceiptOnCharge;
        SavePreferences(Preferences.PrintReceiptOnCharge
            ? "Se imprimirá el ticket al cobrar."
            : "Al cobrar no se imprime el ticket (se puede reimprimir desde Tickets).");
    }

    private void SavePreferences(string ok)
    {
        // Save returns an error message, or null on success; the toast kind follows that result.
        var error = Preferences.Save();
        _overlay.Toast(error is null ? ok : "No se pudo guardar el ajuste: " + error, error is null ? ToastKind.Success : ToastKind.Error);
    }

    // --- Terminal y sincronización: solo se miran ---

    public ObservableCollection<SummaryRow> TerminalRows { get; } = [];
    public ObservableCollection<SummaryRow> SyncRows { get; } = [];

    /// <summary>
    /// Runs each load step in sequence. The catalog is read first to set _verifactuActive, then
    /// printer, terminal and sync are loaded, and optional freshness and update checks come last.
    /// </summary>
    public async Task OnNavigatedToAsync()
    {
        var response = await _catalog.GetLocalAsync();
        _verifactuActive = response?.Restaurant.Verifactu.SubmissionEnabled ?? false;
        await LoadPrinterAsync();
        await LoadTerminalAsync();
        LoadSync();
        if (Freshness is not null) await Freshness.ReloadAsync();
        if (Updates is not null) await Updates.RefreshAsync();
    }

    /// <summary>Lo que hay guardado de la impresora y las impresoras que hay instaladas ahora mismo en Windows.</summary>
    private async Task LoadPrinterAsync()
    {
        PrinterSettings settings;
        try
        {
            // Only IOException is handled here. Other exceptions from the store propagate to the
            // caller of OnNavigatedToAsync.
            settings = await _printerSettings.GetAsync();
        }
        catch (IOException ex)
        {
            ShowPrinterMessage("No se pudieron leer los ajustes: " + ex.Message, true);
            // On a read failure the screen keeps whatever printer values it already had.
            return;
        }

        // The installed printers are listed again on each visit, so printers added or removed
        // since the last visit show up.
        WindowsPrinters.Clear();
        foreach (var name in _discovery.ListWindowsPrinters())
            WindowsPrinters.Add(new ChoiceViewModel(name, name, SelectWindowsPrinter));
        OnPropertyChanged(nameof(HasWindowsPrinters));

        // Setting Kind runs OnKindChanged before the rest of the fields are loaded.
        // LoadPrinterExtras at the end redraws again with the complete state.
        Kind = settings.Kind;
        foreach (var choice in Kinds) choice.IsSelected = choice.Value == settings.Kind.ToString();
        // Assigning the name runs OnWindowsPrinterNameChanged, which reloads the driver details
        // for it.
        WindowsPrinterName = settings.WindowsPrinterName;
        foreach (var choice in WindowsPrinters)
            choice.IsSelected = string.Equals(choice.Value, settings.WindowsPrinterName, StringComparison.Ordinal);
        Host = settings.Host ?? string.Empty;
        // A stored port of 0 or less is shown as the usual 9100.
        PortText = settings.Port > 0 ? settings.Port.ToString(CultureInfo.InvariantCulture) : "9100";
        FileDirectory = settings.FileDirectory ?? string.Empty;
        Paper = settings.Paper;
        foreach (var choice in Papers) choice.IsSelected = choice.Value == settings.Paper.ToString();
        OpenDrawerOnCash = settings.OpenDrawerOnCash;
        PrintQr = settings.PrintQr;
        // Loads mode and advanced options last and under _loadingPrinter, then refreshes driver
        // info and the preview once.
        LoadPrinterExtras(settings);
    }

    private async Task LoadTerminalAsync()
    {
        // Rows are rebuilt from scratch each visit. Without a paired device only the "Sin
        // emparejar" row precedes the machine-wide rows below.
        TerminalRows.Clear();
        var device = await _devices.GetAsync();
        if (device is null)
        {
            TerminalRows.Add(new SummaryRow("Terminal", "Sin emparejar", false));
        }
        else
        {
            TerminalRows.Add(new SummaryRow("Restaurante", device.RestaurantName, true));
            // The legal-name row is added only when the name is non-empty; a missing CIF is shown
            // as a dash instead.
            if (device.LegalName is { Length: > 0 } legalName)
                TerminalRows.Add(new SummaryRow("Razón social", legalName, false));
            TerminalRows.Add(new SummaryRow("CIF", device.Cif ?? "—", false));
            TerminalRows.Add(new SummaryRow("Terminal", device.TerminalName + " (" + device.SeriesCode + ")", true));
            TerminalRows.Add(new SummaryRow("Series", $"{device.Series.Simplified} · {device.Series.Complete} · {device.Series.Rectifying}", false));
            TerminalRows.Add(new SummaryRow("Nº de instalación", device.InstallationNumber, false));
            TerminalRows.Add(new SummaryRow("Dispositivo", device.DeviceId, false));
            TerminalRows.Add(new SummaryRow("Emparejado", device.PairedAt.ToString("d MMM yyyy HH:mm", Spanish), false));
        }
        // These rows appear whether or not the terminal is paired. The trailing slash is trimmed
        // from the server URL for display.
        TerminalRows.Add(new SummaryRow("Servidor", _server.Current.ToString().TrimEnd('/'), false));
        TerminalRows.Add(new SummaryRow("Equipo", Environment.MachineName, false));
        TerminalRows.Add(new SummaryRow("Versión", AppVersionInfo.Version + " · " + AppVersionInfo.BuildLabel, false));
        TerminalRows.Add(new SummaryRow("Base local", _database.IsEncrypted ? "Cifrada (SQLCipher)" : "SIN cifrar", false));
        TerminalRows.Add(new SummaryRow("Datos", Path.GetDirectoryName(_database.DatabasePath) ?? _database.DatabasePath, false));
    }

    private void LoadSync()
    {
        // One snapshot is read, so all rows describe the same moment.
        var snapshot = _sync.Current;
        SyncRows.Clear();
        SyncRows.Add(new SummaryRow("Ventas pendientes de subir", snapshot.PendingSales.ToString(CultureInfo.InvariantCulture), false));
        SyncRows.Add(new SummaryRow("Movimientos de caja pendientes", snapshot.PendingCash.ToString(CultureInfo.InvariantCulture), false));
        // Rejected sales and rejected cash movements are added into one count, and the row is
        // flagged when it is above zero.
        int rejected = snapshot.RejectedSales + snapshot.RejectedCash;
        SyncRows.Add(new SummaryRow("Rechazadas (ver Tickets)", rejected.ToString(CultureInfo.InvariantCulture), rejected > 0));
        SyncRows.Add(new SummaryRow("Última sincronización",
            snapshot.LastSyncAt?.ToLocalTime().ToString("d MMM HH:mm:ss", Spanish) ?? "Nunca", false));
        // The clock-offset row appears only when the snapshot has an offset; ClockWarning decides
        // whether it is flagged.
        if (snapshot.ClockOffset is { } offset)
            SyncRows.Add(new SummaryRow("Desfase del reloj", StatusBarViewModel.FormatOffset(offset), snapshot.ClockWarning));
    }

    private void SelectKind(ChoiceViewModel choice)
    {
        Mark(Kinds, choice);
        // Marks first, then sets Kind, whose change hook updates mode availability, driver info
        // and the preview.
        Kind = Enum.Parse<PrinterTransportKind>(choice.Value);
    }

    private void SelectPaper(ChoiceViewModel choice)
    {
        Mark(Papers, choice);
        Paper = Enum.Parse<PaperWidth>(choice.Value);
    }

    private void SelectWindowsPrinter(ChoiceViewModel choice)
    {
        Mark(WindowsPrinters, choice);
        WindowsPrinterName = choice.Value;
    }

    [RelayCommand]
    private void ToggleDrawer() => OpenDrawerOnCash = !OpenDrawerOnCash;

    [RelayCommand]
    private void ToggleQr() => PrintQr = !PrintQr;

    /// <summary>Los ajustes de la pantalla, validados; <see langword="null"/> (con el motivo a la vista) si falta algo.</summary>
    public PrinterSettings? BuildSettings()
    {
        // Only network printers validate host and port. Other kinds keep 9100 here, and
        // ComposeSettings stores it as is.
        int port = 9100;
        if (IsNetworkKind)
        {
            if (string.IsNullOrWhiteSpace(Host))
            {
                ShowPrinterMessage("Indica la IP de la impresora (p. ej. 192.168.1.50).", true);
                return null;
            }
            // NumberStyles.None rejects signs and spaces. "9100" passes; "-1", " 9100" and "70000"
            // are refused with a message.
            if (!int.TryParse(PortText, NumberStyles.None, CultureInfo.InvariantCulture, out port) || port is < 1 or > 65535)
            {
                ShowPrinterMessage("Puerto no válido (normalmente 9100).", true);
                return null;
            }
        }
        if (IsWindowsKind && string.IsNullOrWhiteSpace(WindowsPrinterName))
        {
            ShowPrinterMessage("Elige la impresora de Windows.", true);
            return null;
        }
        // Validating here can still return null when the code-page text is not a byte.
        return WithPrinterExtras(ComposeSettings(port), validate: true);
    }

    private PrinterSettings ComposeSettings(int? port = null)
    {
        // This path never fails, which lets it serve the preview. Unparsable text becomes 9100,
        // and a parsed 0 or a value over 65535 also becomes 9100. Blank strings become null and
        // other text is trimmed.
        port ??= int.TryParse(PortText, NumberStyles.None, CultureInfo.InvariantCulture, out int parsed) ? parsed : 9100;
        return new PrinterSettings(
            Kind,
            string.IsNullOrWhiteSpace(WindowsPrinterName) ? null : WindowsPrinterName,
            string.IsNullOrWhiteSpace(Host) ? null : Host.Trim(),
            port is > 0 and <= 65535 ? port.Value : 9100,
            string.IsNullOrWhiteSpace(FileDirectory) ? null : FileDirectory.Trim(),
            Paper,
            OpenDrawerOnCash,
            PrintQr);
    }

    private bool CanUsePrinter() => !IsBusy;

    [RelayCommand(CanExecute = nameof(CanUsePrinter))]
    private async Task SaveAsync()
    {
        // Only a successful save replaces the message; on failure the validation or IO message
        // stays visible.
        if (await SaveCoreAsync()) ShowPrinterMessage("Ajustes de impresora guardados.", false);
    }

    private async Task<bool> SaveCoreAsync()
    {
        // A null from BuildSettings means a message is already shown, so this returns false
        // without saving.
        var settings = BuildSettings();
        if (settings is null) return false;
        try
        {
            await _printerSettings.SaveAsync(settings);
            return true;
        }
        catch (IOException ex)
        {
            ShowPrinterMessage("No se pudo guardar: " + ex.Message, true);
            return false;
        }
    }

    /// <summary>
    /// On success the wizard opens at the Ask step through AskTestResult.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanUsePrinter))]
    private Task TestPrintAsync()
        => RunPrinterAsync("Imprimiendo prueba…", ct => _printer.PrintTestAsync(ct), "Prueba impresa.", AskTestResult);

    [RelayCommand(CanExecute = nameof(CanUsePrinter))]
    private Task OpenDrawerAsync()
        => RunPrinterAsync("Abriendo cajón…", ct => _printer.OpenDrawerAsync(ct), "Cajón abierto.");

    /// <summary>Guarda los ajustes y, si se ha podido, manda la orden a la impresora fuera del hilo de la pantalla.</summary>
    private async Task RunPrinterAsync(string busyText, Func<CancellationToken, Task<PrintResult>> action, string okText, Action? onOk = null)
    {
        // Closes any open wizard and marks the screen busy before anything else, so the printer
        // buttons are disabled for the whole run.
        WizardStep = PrinterWizardStep.None;
        IsBusy = true;
        ShowPrinterMessage(busyText, false);
        try
        {
            // The on-screen settings are saved first; a validation or IO failure stops before
            // anything is sent to the printer.
            if (!await SaveCoreAsync()) return;
            // Runs the printer call on the thread pool so the screen stays responsive. It uses
            // CancellationToken.None, so the job cannot be cancelled from here.
            var result = await Task.Run(() => action(CancellationToken.None));
            ShowPrinterMessage(result.Ok ? okText : "Error: " + result.Error, !result.Ok);
            if (result.Ok) onOk?.Invoke();
        }
        catch (Exception ex)
        {
            // Any exception, whether from saving or printing, ends up as an error message instead
            // of escaping the command.
            ShowPrinterMessage("Error: " + ex.Message, true);
        }
        finally
        {
            // Reset in finally, so the buttons come back after success, failure, an early return
            // or an exception.
            IsBusy = false;
        }
    }

    private void ShowPrinterMessage(string text, bool error)
    {
        PrinterMessage = text;
        PrinterMessageIsError = error;
    }

    [RelayCommand]
    private async Task SyncNowAsync()
    {
        _overlay.Toast("Sincronizando…", ToastKind.Info);
        // The sync rows are rebuilt only after the engine finishes, so the counts shown are the
        // ones after the sync.
        await _engine.SyncNowAsync();
        LoadSync();
        _overlay.Toast("Sincronización terminada", ToastKind.Success);
    }

    [RelayCommand]
    private async Task UnpairAsync()
    {
        // Checks run in order: permission, then pending uploads, then the user's confirmation. Any
        // of them can stop the unpairing.
        if (!CanUnpair)
        {
            await _overlay.AlertAsync("Desemparejar", UserText.MissingPermission(TpvAction.ManageTpvUsers));
            return;
        }
        var snapshot = _sync.Current;
        // Example: 2 pending sales and 1 pending cash movement give "Hay 3 ventas o movimientos…",
        // and unpairing is refused.
        int pending = snapshot.PendingSales + snapshot.PendingCash;
        if (pending > 0)
        {
            await _overlay.AlertAsync("Desemparejar",
                $"Hay {pending} ventas o movimientos de caja sin subir. Conecta el equipo y espera a que suban antes de desemparejar: si no, se perderían.");
            return;
        }
        if (!await _overlay.ConfirmAsync("Desemparejar este equipo",
                "El equipo dejará de poder vender hasta que se empareje otra vez con un código nuevo del panel. Las ventas emitidas se conservan.",
                "Desemparejar", true, "Cancelar"))
            return;
        try
        {
            // Passes the signed-in user's name, which may be null. Only PosException is caught
            // below; other exceptions escape the command.
            await _pairing.UnpairAsync(_session.CurrentUser?.Name);
        }
        catch (PosException ex)
        {
            await _overlay.AlertAsync("No se pudo desemparejar", ex.Message);
            return;
        }
        // Signs out before navigating, so the pairing screen starts with no active user.
        _session.SignOut();
        _navigation.NavigateTo<PairingViewModel>();
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsPrinterPage), nameof(IsDisplayPage), nameof(IsCatalogPage), nameof(IsDevicePage), nameof(IsAboutPage))]
    public partial SettingsPage Page { get; set; }

    public bool IsPrinterPage => Page == SettingsPage.Printer;
    public bool IsDisplayPage => Page == SettingsPage.Display;
    public bool IsCatalogPage => Page == SettingsPage.Catalog;
    public bool IsDevicePage => Page == SettingsPage.Device;
    public bool IsAboutPage => Page == SettingsPage.About;

    [RelayCommand]
    private void ShowPage(string? page)
    {
        // Unknown or numeric page names are ignored and the current page stays.
        if (Enum.TryParse<SettingsPage>(page, true, out var value) && Enum.IsDefined(value)) Page = value;
    }

    private void InitPages()
    {
        // When the updates section reports a pending About request, Settings opens on the About
        // page instead of the default one.
        if (Updates?.ConsumeAboutRequest() == true) Page = SettingsPage.About;
    }

    /// <summary>Si el usuario puede desemparejar el equipo y, si no, por qué.</summary>
    public bool CanUnpair => _session.Can(TpvAction.ManageTpvUsers);
    /// <summary>
    /// Null when the user has the permission, so the view can hide the hint.
    /// </summary>
    public string? UnpairHint => CanUnpair ? null : UserText.MissingPermission(TpvAction.ManageTpvUsers);

    // --- Impresora: tipo de impresión, opciones avanzadas y asistente ---

    /// <summary>Cómo se manda el ticket a la impresora: texto, imagen o controlador de Windows.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ModeName))]
    public partial PrintMode Mode { get; private set; } = PrintMode.EscPosText;

    /// <summary>
    /// Derived from Mode and raised with it, so the name follows every mode change.
    /// </summary>
    public string ModeName => PrintProfile.ModeName(Mode);

    /// <summary>Las opciones avanzadas están plegadas.</summary>
    [ObservableProperty] public partial bool ShowAdvanced { get; private set; }

    /// <summary>Nº de tabla de caracteres (texto): vacío = la de por defecto.</summary>
    [ObservableProperty] public partial string CodePageText { get; set; } = string.Empty;

    [ObservableProperty] public partial bool CancelKanji { get; private set; }

    /// <summary>Columnas por línea (texto); <see langword="null"/> = el ancho del papel.</summary>
    [ObservableProperty] public partial int? Columns { get; private set; }

    /// <summary>Líneas en blanco que se avanzan antes de cortar el papel (0–10).</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FeedLinesText))]
    public partial int FeedLines { get; private set; } = 4;

    /// <summary>
    /// Example: 1 gives "1 línea" and 4 gives "4 líneas".
    /// </summary>
    public string FeedLinesText => FeedLines == 1 ? "1 línea" : $"{FeedLines.ToString(CultureInfo.InvariantCulture)} líneas";

    /// <summary>Duración del pulso de apertura del cajón (50/100/200 ms).</summary>
    [ObservableProperty] public partial int DrawerPulseMs { get; private set; } = 50;

    /// <summary>Tamaño del código QR (3–10 puntos por módulo).</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(QrModuleText))]
    public partial int QrModule { get; private set; } = 5;

    public string QrModuleText => $"{QrModule.ToString(CultureInfo.InvariantCulture)} puntos";

    /// <summary>
    /// Shows the installation's default table number as the placeholder for an empty code-page box.
    /// </summary>
    public string CodePagePlaceholder => _printingDefaults.CodePageTable.ToString(CultureInfo.InvariantCulture) + " (PC858, con €)";

    public IReadOnlyList<PrintModeOptionViewModel> PrintModes { get; private set; } = [];
    public IReadOnlyList<ChoiceViewModel> ColumnChoices { get; private set; } = [];
    public IReadOnlyList<ChoiceViewModel> DrawerPulseChoices { get; private set; } = [];
    public IReadOnlyList<ChoiceViewModel> PreviewKinds { get; private set; } = [];

    /// <summary>Cómo saldría impreso en la impresora marcada (la prueba o un ticket de ejemplo).</summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasPreview))]
    public partial Avalonia.Media.Imaging.Bitmap? PreviewImage { get; private set; }

    public bool HasPreview => PreviewImage is not null;

    /// <summary>Si <see langword="false"/> es la página de prueba; si <see langword="true"/> un ticket de ejemplo.</summary>
    [ObservableProperty] public partial bool PreviewIsSample { get; private set; }

    /// <summary>El texto de debajo del dibujo (o el motivo de que no se haya podido dibujar).</summary>
    [ObservableProperty] public partial string? PreviewCaption { get; private set; }

    /// <summary>Dibuja la vista previa de los tickets.</summary>
    private ITicketPreview? _preview;
    private IPrinterDiagnostics? _diagnostics;
    /// <summary>Lo que esta instalación usa por defecto cuando no se ha tocado nada.</summary>
    private PrintingOptions _printingDefaults = new PrintingOptions();
    /// <summary>
    /// Increased on each preview request. A render whose captured number no longer matches is
    /// dropped, so only the newest request shows.
    /// </summary>
    private int _previewVersion;
    /// <summary>
    /// True while LoadPrinterExtras applies stored values; RefreshPreviewAsync skips drawing until
    /// it clears.
    /// </summary>
    private bool _loadingPrinter;
    /// <summary>
    /// The last preview task that was started. It is returned to callers when a new request is
    /// skipped, so awaiting it still waits for the latest drawing.
    /// </summary>
    private Task _previewTask = Task.CompletedTask;

    /// <summary>Los datos del controlador de Windows (en «Opciones avanzadas»).</summary>
    public ObservableCollection<SummaryRow> DriverRows { get; } = [];
    /// <summary>
    /// Computed from the collection count, so it is raised by hand after DriverRows changes.
    /// </summary>
    public bool HasDriverInfo => DriverRows.Count > 0;
    /// <summary>Una pista sobre el tipo de impresión según el controlador elegido.</summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasDriverInfo))]
    public partial string? DriverHint { get; private set; }

    // — Asistente de comprobación —
    /// <summary>Lo que hay que revisar cuando ya se han probado todos los tipos de impresión.</summary>
    public ObservableCollection<string> WizardTips { get; } = [];

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(IsWizardAsking), nameof(IsWizardSuggesting), nameof(IsWizardExhausted), nameof(IsWizardOpen))]
    public partial PrinterWizardStep WizardStep { get; private set; }

    public bool IsWizardOpen => WizardStep != PrinterWizardStep.None;
    public bool IsWizardAsking => WizardStep == PrinterWizardStep.Ask;
    public bool IsWizardSuggesting => WizardStep == PrinterWizardStep.Suggest;
    public bool IsWizardExhausted => WizardStep == PrinterWizardStep.Exhausted;

    /// <summary>La alternativa que se propone probar; el cambio se aplica y se guarda solo si lo acepta.</summary>
    [ObservableProperty] public partial PrintMode? SuggestedMode { get; private set; }
    [ObservableProperty] public partial string? WizardTitle { get; private set; }
    [ObservableProperty] public partial string? WizardText { get; private set; }
    [ObservableProperty] public partial string? WizardActionText { get; private set; }

    private void InitPrinter(ITicketPreview? preview, IPrinterDiagnostics? diagnostics, PrintingOptions? printingOptions)
    {
        _preview = preview;
        _diagnostics = diagnostics;
        // Missing options fall back to a new PrintingOptions, and the advanced values start from
        // those defaults.
        _printingDefaults = printingOptions ?? new PrintingOptions();
        FeedLines = _printingDefaults.FeedLinesBeforeCut;
        QrModule = _printingDefaults.QrModuleSize;
        CancelKanji = _printingDefaults.CancelKanjiMode;

        PrintModes =
        [
            new(PrintMode.EscPosText, PrintProfile.ModeName(PrintMode.EscPosText), "El de siempre y el más rápido. Para impresoras Epson y compatibles.", SelectMode),
            new(PrintMode.EscPosImage, PrintProfile.ModeName(PrintMode.EscPosImage), "El ticket se manda como imagen. Si salen símbolos raros en lugar de acentos o del €.", SelectMode),
            new(PrintMode.WindowsDriver, PrintProfile.ModeName(PrintMode.WindowsDriver), "Imprime con el controlador instalado en Windows. Vale para cualquier impresora (también Star TSP100).", SelectMode),
        ];
        // The empty value is "Auto"; SelectColumns turns it into a null Columns, which means the
        // paper width decides.
        ColumnChoices = Choices([("Auto", string.Empty), ("32", "32"), ("42", "42"), ("48", "48")], string.Empty, SelectColumns);
        DrawerPulseChoices = Choices([("50 ms", "50"), ("100 ms", "100"), ("200 ms", "200")], "50", SelectDrawerPulse);
        PreviewKinds = Choices([("Prueba", "test"), ("Ticket de ejemplo", "sample")], "test", SelectPreviewKind);
        // Starts in text mode until stored settings say otherwise.
        MarkMode(PrintMode.EscPosText);
    }

    /// <summary>Lo que hay guardado de las opciones avanzadas.</summary>
    private void LoadPrinterExtras(PrinterSettings settings)
    {
        // Prevents each assignment below from starting its own preview. Reset in finally, even if
        // loading throws.
        _loadingPrinter = true;
        try
        {
            MarkMode(settings.Mode);
            CodePageText = settings.CodePageTable?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            // Nullable stored values mean "use the installation default".
            CancelKanji = settings.CancelKanjiMode ?? _printingDefaults.CancelKanjiMode;
            Columns = settings.Columns;
            // Pick uses Single, so the stored value must match exactly one option; it runs that
            // option's SelectCommand, which also marks it.
            Pick(ColumnChoices, settings.Columns?.ToString(CultureInfo.InvariantCulture) ?? string.Empty);
            // Keeps the value in 0–10, like FeedLess and FeedMore. Example: a stored 15 loads as
            // 10.
            FeedLines = Math.Clamp(settings.FeedLinesBeforeCut ?? _printingDefaults.FeedLinesBeforeCut, 0, 10);
            DrawerPulseMs = settings.DrawerPulseMs ?? 50;
            Pick(DrawerPulseChoices, DrawerPulseMs.ToString(CultureInfo.InvariantCulture));
            // Keeps the QR module size in 3–10, like QrLess and QrMore. Example: a stored 2 loads
            // as 3.
            QrModule = Math.Clamp(settings.QrModuleSize ?? _printingDefaults.QrModuleSize, 3, 10);
            WizardStep = PrinterWizardStep.None;
            // Run after Kind is known, so a stored WindowsDriver mode on a network printer is
            // switched to image mode.
            UpdateModeAvailability();
        }
        finally
        {
            _loadingPrinter = false;
        }
        // Both run after the flag is cleared, so exactly one preview is requested for the loaded
        // state.
        LoadDriverInfo();
        RefreshPreview();
    }

    /// <summary>
    /// Añade a los ajustes el modo de impresión (<see cref="EffectiveScreenMode"/>) y las opciones avanzadas;
    /// lo que coincide con lo de por defecto no se guarda. En la pantalla una tabla de caracteres no válida se ignora;
    /// al guardar sí que se valida (<paramref name="validate"/>), para no guardar nada a medias.
    /// </summary>
    private PrinterSettings? WithPrinterExtras(PrinterSettings settings, bool validate)
    {
        byte? codePage = null;
        if (!string.IsNullOrWhiteSpace(CodePageText))
        {
            // Example: "19" gives 19. "300" or "abc" is not a byte; it is ignored for the preview
            // and rejected when saving.
            if (byte.TryParse(CodePageText.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out byte value))
                codePage = value;
            else if (validate)
            {
                ShowPrinterMessage("Tabla de caracteres no válida: un número de 0 a 255 (19 = PC858).", true);
                return null;
            }
        }

        // Only values that differ from the defaults are stored. Example: FeedLines 4 with a
        // default of 4 is saved as null, and a 50 ms pulse as null. Columns is always stored as it
        // stands.
        return settings with
        {
            Mode = EffectiveScreenMode(),
            CodePageTable = codePage == _printingDefaults.CodePageTable ? null : codePage,
            CancelKanjiMode = CancelKanji != _printingDefaults.CancelKanjiMode ? CancelKanji : null,
            Columns = Columns,
            FeedLinesBeforeCut = FeedLines != _printingDefaults.FeedLinesBeforeCut ? FeedLines : null,
            DrawerPulseMs = DrawerPulseMs != 50 ? DrawerPulseMs : null,
            QrModuleSize = QrModule != _printingDefaults.QrModuleSize ? QrModule : null,
        };
    }

    /// <summary>
    /// Por red, el «Controlador de Windows» no puede entrar (va por la cola del sistema, no por el puerto): lo que se guarda
    /// y se manda a imprimir es la imagen.
    /// </summary>
    private PrintMode EffectiveScreenMode()
        => IsNetworkKind && Mode == PrintMode.WindowsDriver ? PrintMode.EscPosImage : Mode;

    private void SelectMode(PrintModeOptionViewModel option)
    {
        // Greyed-out modes cannot be picked, even if the view sends the command.
        if (!option.IsAvailable) return;
        MarkMode(option.Mode);
        // A manual pick closes the Suggest and Exhausted steps, but leaves an open "did it print?"
        // question as it is.
        if (IsWizardSuggesting || IsWizardExhausted) WizardStep = PrinterWizardStep.None;
    }

    private void MarkMode(PrintMode mode)
    {
        // Setting Mode also redraws the preview through OnModeChanged.
        foreach (var option in PrintModes) option.IsSelected = option.Mode == mode;
        Mode = mode;
    }

    /// <summary>Por red no hay «Controlador de Windows»: se desactiva y, si estaba elegido, se pasa a imagen.</summary>
    private void UpdateModeAvailability()
    {
        // Only the Windows-driver option becomes unavailable, and only for network printers.
        foreach (var option in PrintModes) option.IsAvailable = option.Mode != PrintMode.WindowsDriver || !IsNetworkKind;
        if (IsNetworkKind && Mode == PrintMode.WindowsDriver) MarkMode(PrintMode.EscPosImage);
    }

    [RelayCommand]
    private void ToggleAdvanced() => ShowAdvanced = !ShowAdvanced;

    [RelayCommand]
    private void ToggleKanji() => CancelKanji = !CancelKanji;

    /// <summary>
    /// FeedLess and FeedMore keep the value within 0–10.
    /// </summary>
    [RelayCommand]
    private void FeedLess() => FeedLines = Math.Max(0, FeedLines - 1);

    [RelayCommand]
    private void FeedMore() => FeedLines = Math.Min(10, FeedLines + 1);

    /// <summary>
    /// QrLess and QrMore keep the module size within 3–10.
    /// </summary>
    [RelayCommand]
    private void QrLess() => QrModule = Math.Max(3, QrModule - 1);

    [RelayCommand]
    private void QrMore() => QrModule = Math.Min(10, QrModule + 1);

    [RelayCommand]
    private void ResetAdvanced()
    {
        // Restores only the advanced options; the print mode and whether the panel is expanded
        // stay as they are.
        CodePageText = string.Empty;
        CancelKanji = _printingDefaults.CancelKanjiMode;
        Columns = null;
        // Pick runs SelectColumns, which sets Columns again to null for the "Auto" entry.
        Pick(ColumnChoices, string.Empty);
        FeedLines = _printingDefaults.FeedLinesBeforeCut;
        DrawerPulseMs = 50;
        Pick(DrawerPulseChoices, "50");
        QrModule = _printingDefaults.QrModuleSize;
    }

    private void SelectColumns(ChoiceViewModel choice)
    {
        Mark(ColumnChoices, choice);
        // The empty "Auto" value does not parse, so Columns becomes null.
        Columns = int.TryParse(choice.Value, NumberStyles.None, CultureInfo.InvariantCulture, out int value) ? value : null;
    }

    private void SelectDrawerPulse(ChoiceViewModel choice)
    {
        Mark(DrawerPulseChoices, choice);
        DrawerPulseMs = int.Parse(choice.Value, NumberStyles.None, CultureInfo.InvariantCulture);
    }

    private void SelectPreviewKind(ChoiceViewModel choice)
    {
        Mark(PreviewKinds, choice);
        // Switches between the test page and a sample ticket and redraws immediately.
        PreviewIsSample = choice.Value == "sample";
        RefreshPreview();
    }

    /// <summary>Pide (y espera) la vista previa de la impresora marcada.</summary>
    public Task RefreshPreviewAsync()
    {
        // Returns the previous task when no preview service exists or while loading, so callers
        // never wait on a new drawing in those cases.
        if (_preview is null || _loadingPrinter) return _previewTask;
        _previewTask = RefreshPreviewCoreAsync(_preview);
        return _previewTask;
    }

    /// <summary>Si todavía se está dibujando la vista previa.</summary>
    public bool IsPreviewPending => !_previewTask.IsCompleted;

    /// <summary>
    /// Pide un dibujo nuevo cuando cambia una opción: <b>en un segundo plano</b> (el rasterizado de un ticket puede
    /// tardar y no puede frenar lo que se está tecleando). Solo el último se muestra: si mientras tanto se ha pedido
    /// otro, el anterior se descarta cuando llega.
    /// </summary>
    private void RefreshPreview() => RefreshPreviewAsync();

    private async Task RefreshPreviewCoreAsync(ITicketPreview preview)
    {
        // Captures this request's number before any await, so later requests can make it stale.
        int version = ++_previewVersion;
        // Without validation, an invalid code page is simply left out and the preview still draws.
        var settings = WithPrinterExtras(ComposeSettings(), validate: false);
        if (settings is null) return;

        // Read once, so toggling the preview kind mid-render does not mix test-page settings with
        // sample data.
        bool sample = PreviewIsSample;
        try
        {
            // Only the sample ticket needs the local catalog; it may be null if nothing has been
            // downloaded yet.
            var catalog = sample ? await _catalog.GetLocalAsync() : null;
            // Rasterising runs on the thread pool so typing and clicking are not held up.
            var result = await Task.Run(() => sample
                ? preview.PreviewSampleSaleAsync(settings, catalog)
                : preview.PreviewTestPageAsync(settings));

            if (version != _previewVersion) return; // ya está en marcha uno más reciente
            PreviewImage = TicketPreviewImages.ToBitmap(result);
            PreviewCaption = TicketPreviewImages.Caption(result, settings);
        }
        catch (Exception ex)
        {
            // On failure the caption explains why, and the previous image stays.
            PreviewCaption = $"No se pudo dibujar la vista previa: {ex.Message}";
        }
    }

    /// <summary>
    /// Los datos del controlador instalado en Windows: se ven en «Opciones avanzadas» y dan una pista sobre
    /// el tipo de impresión que conviene.
    /// </summary>
    private void LoadDriverInfo()
    {
        DriverRows.Clear();
        DriverHint = null;
        // Driver details exist only for the Windows spooler with a printer chosen and a
        // diagnostics service present; otherwise the rows and hint stay cleared.
        if (_diagnostics is null || !IsWindowsKind || string.IsNullOrWhiteSpace(WindowsPrinterName))
        {
            OnPropertyChanged(nameof(HasDriverInfo));
            return;
        }

        PrinterDriverInfo? info;
        // Any exception from the diagnostics service is treated the same as no information.
        try { info = _diagnostics.GetDriverInfo(WindowsPrinterName); }
        catch (Exception) { info = null; }

        if (info is null)
        {
            DriverHint = OperatingSystem.IsWindows()
                ? "No se pudieron leer los datos del controlador."
                : "Los datos del controlador solo se ven en Windows.";
            OnPropertyChanged(nameof(HasDriverInfo));
            return;
        }

        foreach (var (name, value) in info.Rows())
            DriverRows.Add(new SummaryRow(name, value, false));

        // Hints in order of precedence: a driver that refuses RAW data, then a v4 (XPS) driver,
        // then the general advice about the wizard.
        DriverHint = info.AcceptsRaw is false
            ? "Este controlador no admite datos directos (RAW): usa «Controlador de Windows (gráfico)»."
            : info.IsV4Driver
                ? "Controlador v4 (XPS): si en «Texto ESC/POS» sale poco o nada, prueba «Controlador de Windows (gráfico)»."
                : "Si la prueba sale con símbolos raros o casi en blanco, el asistente te propone otro tipo de impresión.";
        // Raised explicitly, because filling DriverRows does not notify HasDriverInfo, and
        // DriverHint may not have changed value.
        OnPropertyChanged(nameof(HasDriverInfo));
    }

    // --- Asistente de comprobación ---

    /// <summary>Pregunta cómo ha salido la prueba impresa.</summary>
    private void AskTestResult()
    {
        // Clears leftovers from an earlier wizard run before asking about the new test print.
        WizardTips.Clear();
        WizardTitle = "¿Se ha impreso bien?";
        WizardText = "Mira el papel: tiene que verse el texto con acentos, la ñ y el €, la regla de números completa y el QR.";
        WizardActionText = null;
        SuggestedMode = null;
        WizardStep = PrinterWizardStep.Ask;
    }

    [RelayCommand]
    private void WizardYes()
    {
        WizardStep = PrinterWizardStep.None;
        ShowPrinterMessage("¡Perfecto! La impresora queda en «" + ModeName + "».", false);
    }

    [RelayCommand]
    private void WizardNo()
    {
        WizardTips.Clear();
        // Example: after text mode it suggests image mode; after image mode on a network printer
        // there is nothing left and the tips are shown.
        var next = NextMode(Mode);
        if (next is { } suggested)
        {
            SuggestedMode = suggested;
            WizardTitle = suggested == PrintMode.EscPosImage ? "Probemos a imprimir el ticket como imagen"
                : "Probemos con el controlador de Windows";
            WizardText = suggested == PrintMode.EscPosImage
                ? "La impresora recibe el ticket pero no entiende bien el texto. Como imagen, los acentos, la ñ y el € salen siempre bien."
                : "Hay impresoras (por ejemplo, las Star TSP100) que no entienden los comandos de tickets. Con el controlador de Windows se imprime como cualquier documento.";
            WizardActionText = "Probar con «" + PrintProfile.ModeName(suggested) + "»";
            WizardStep = PrinterWizardStep.Suggest;
        }
        else
        {
            // Ya se han probado todos los modos y sigue sin salir: no queda nada que cambiar por aquí.
            SuggestedMode = null;
            WizardTitle = "Vamos a revisar la impresora";
            WizardText = "Ya se han probado todos los tipos de impresión. Comprueba esto:";
            WizardActionText = null;
            // The first tip depends on the transport: network printers get the IP and port check,
            // and every other kind gets the Windows test page advice.
            if (IsNetworkKind)
            {
                WizardTips.Add("Que la IP es la de la impresora (se imprime al encenderla manteniendo pulsado FEED) y el puerto 9100.");
            }
            else
            {
                WizardTips.Add("Imprime una página de prueba desde Windows (Impresoras › Propiedades). Si tampoco sale, reinstala el controlador del fabricante.");
            }
            WizardTips.Add("Que el papel es térmico y está puesto por la cara buena: si lo rascas con la uña, se oscurece.");
            WizardTips.Add("Si el ticket sale cortado por la derecha, en «Opciones avanzadas» elige 42 columnas.");
            WizardTips.Add("Si solo falla el cajón, actívalo en las preferencias del controlador («Abrir cajón»).");
            WizardStep = PrinterWizardStep.Exhausted;
        }
    }

    [RelayCommand]
    private async Task WizardAcceptAsync()
    {
        // Does nothing unless a mode was suggested. The accepted mode is then saved by the test
        // print, because RunPrinterAsync saves before printing.
        if (SuggestedMode is not { } mode) return;
        MarkMode(mode);
        WizardStep = PrinterWizardStep.None;
        // Calls the method directly, not the command, and starts a new test that can reopen the
        // wizard at Ask.
        await TestPrintAsync();
    }

    [RelayCommand]
    private void WizardClose() => WizardStep = PrinterWizardStep.None;

    [RelayCommand]
    private void WizardShowAdvanced()
    {
        ShowAdvanced = true;
        // Expands the advanced options and closes the wizard so they can be edited.
        WizardStep = PrinterWizardStep.None;
    }

    /// <summary>
    /// La siguiente alternativa que todavía no se ha probado, o <see langword="null"/> si ya se han probado todas.
    /// </summary>
    public PrintMode? NextMode(PrintMode current) => current switch
    {
        PrintMode.EscPosText => PrintMode.EscPosImage,
        PrintMode.EscPosImage => IsNetworkKind ? null : PrintMode.WindowsDriver, // por red no hay controlador de Windows
        _ => null,
    };

    partial void OnKindChanged(PrinterTransportKind value)
    {
        // Availability comes first, so a WindowsDriver mode on a network printer is switched
        // before the driver info and preview are refreshed.
        UpdateModeAvailability();
        LoadDriverInfo();
        RefreshPreview();
    }

    partial void OnWindowsPrinterNameChanged(string? value) => LoadDriverInfo();

    /// <summary>
    /// Each hook here starts a redraw when an option that affects the printed ticket changes.
    /// CodePageText, CancelKanji and DrawerPulseMs have no hook, so editing them alone does not
    /// redraw.
    /// </summary>
    partial void OnPaperChanged(PaperWidth value) => RefreshPreview();

    partial void OnPrintQrChanged(bool value) => RefreshPreview();

    partial void OnModeChanged(PrintMode value) => RefreshPreview();

    partial void OnColumnsChanged(int? value) => RefreshPreview();

    partial void OnFeedLinesChanged(int value) => RefreshPreview();

    partial void OnQrModuleChanged(int value) => RefreshPreview();
}

/// <summary>Las páginas de Ajustes.</summary>
public enum SettingsPage
{
    /// <summary>
    /// Printer is the zero value, so Page starts here unless InitPages selects About.
    /// </summary>
    Printer,
    Display,
    Catalog,
    Device,
    About,
}

/// <summary>El paso del asistente tras una prueba de impresión.</summary>
public enum PrinterWizardStep
{
    /// <summary>
    /// The zero value, so the wizard starts closed; the printer commands and manual actions set it
    /// back to this.
    /// </summary>
    None,
    /// <summary>
    /// Set by AskTestResult after a test print succeeds.
    /// </summary>
    Ask,
    /// <summary>
    /// Set by WizardNo when NextMode finds an untried alternative.
    /// </summary>
    Suggest,
    /// <summary>
    /// Set by WizardNo when no alternative remains and only the checklist tips are shown.
    /// </summary>
    Exhausted,
}
