using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ElbeVio.Pos.App.Controls;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.App.Navigation;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Sales;
using ElbeVio.Pos.Data.Sales;
using ElbeVio.Pos.Printing;
using ElbeVio.Pos.Sync;

namespace ElbeVio.Pos.App.ViewModels;

public sealed partial class SaleViewModel : ViewModelBase, INavigationAware, ISectionPage
{
    /// <summary>Tras una venta: guarda el último documento emitido (para "Reimprimir")
    /// y muestra el aviso. Si no se pudo imprimir sigue siendo válida y se avisa.</summary>
    public async Task AfterIssuedAsync(IssuedSale issued, long changeCents, bool print = true)
    {
        ArgumentNullException.ThrowIfNull(issued);

        var number = issued.Sale.Invoice.Number;
        var document = issued.Sale.Invoice.Type == InvoiceType.F1 ? "Factura" : "Ticket";
        var emitted = issued.Sale.Invoice.Type == InvoiceType.F1 ? "emitida" : "emitido";
        // The sale id is stored before any printing, so Reprint is available even when this print
        // fails.
        _lastSaleId = issued.Sale.SaleId;
        LastInvoiceNumber = number;
        // Change is shown only when positive; zero or negative change adds nothing to the banner.
        var change = changeCents > 0 ? " · Cambio " + Money.FromCents(changeCents).ToDisplayString() : string.Empty;
        BannerIsWarning = false;
        BannerIsNotPrinted = false;
        // Both banner flags are reset before the new text so a warning or "not printed" state from
        // the previous sale never carries over.
        BannerText = $"{document} {number} {emitted}{change} · Imprimiendo…";

        // Si se marcó "Enviar a cocina", la cocina lo recibe por el sync (o al reconectar).
        if (issued.Sale.Kitchen?.Send == true)
        {
            // The connection state is read once at issue time; the notice does not update if the
            // connection changes afterwards.
            var connected = _sync.Current.Connection == ConnectionState.Online;
            KitchenNoticeIsWarning = !connected;
            KitchenNotice = connected
                ? "Enviado a cocina"
                : "Sin conexión: la cocina lo recibirá cuando vuelva la red.";
        }
        else
            KitchenNotice = null;

        // IsPrinting covers the whole print or drawer path and is cleared in finally, including on
        // the early returns and on exceptions, so CanReprint becomes true again.
        IsPrinting = true;
        try
        {
            // With print false the sale is not printed at all; the banner is marked not printed
            // before the drawer call so Reprint later skips opening the drawer again.
            if (!print)
            {
                // Cajón en abierto: la venta ya está emitida; sin ticket, se abre el
                // cajón y queda un aviso persistente con Reimprimir.
                BannerIsWarning = false;
                BannerText = $"{document} {number} {emitted}{change} · sin imprimir";
                BannerIsNotPrinted = true;

                var drawer = await _checkout.OpenDrawerForAsync(issued.Sale);
                if (!drawer.Ok)
                {
                    // A drawer failure switches to a warning but keeps BannerIsNotPrinted set, so
                    // both flags are true and the text replaces "sin imprimir".
                    BannerIsWarning = true;
                    BannerText = $"{document} {number} {emitted}{change}. No se pudo abrir el cajón: {drawer.Error}";
                }
                return;
            }

            var printed = await _checkout.PrintSaleAsync(issued.Sale.SaleId, copy: false);
            if (!printed.Ok)
            {
                BannerIsWarning = true;
                BannerText = $"{document} {number} {emitted}{change}. No se pudo imprimir: {printed.Error}";
                return;
            }

            BannerText = $"{document} {number} {emitted}{change}";
        }
        finally
        {
            IsPrinting = false;
        }
    }

    /// <summary>
    /// Reprint is disabled while any print is running, which prevents two overlapping print jobs
    /// from this screen.
    /// </summary>
    private bool CanReprint() => _lastSaleId != null && !IsPrinting;

    [RelayCommand(CanExecute = nameof(CanReprint))]
    private async Task ReprintLastAsync()
    {
        // Checked again because the command can still run without going through CanExecute.
        if (_lastSaleId == null)
            return;

        IsPrinting = true;
        try
        {
            // Tras una venta impresa sin avisos, reimprimir va como original y abre también el cajón;
            // con un aviso o una venta sin imprimir va como copia y no lo abre.
            var result = await _checkout.PrintSaleAsync(_lastSaleId, copy: BannerIsWarning || BannerIsNotPrinted);
            // Any reprint attempt, successful or not, ends the "not printed" state; a failure is
            // shown through BannerIsWarning instead.
            BannerIsNotPrinted = false;
            if (result.Ok)
            {
                BannerIsWarning = false;
                BannerText = "Ticket " + LastInvoiceNumber + " impreso";
            }
            else
            {
                BannerIsWarning = true;
                BannerText = "Ticket " + LastInvoiceNumber + ": no se pudo imprimir: " + result.Error;
            }
        }
        finally
        {
            IsPrinting = false;
        }
    }

    [RelayCommand]
    private void DismissBanner()
    {
        BannerText = null;
        KitchenNotice = null;
    }

    /// <summary>Frescura de los datos del catálogo (null si no hay).</summary>
    public CatalogFreshness? Freshness { get; private set; }

    /// <summary>Pedidos del panel derecho en pantallas anchas (null hasta que se adjunta).</summary>
    public ServerOrdersViewModel? OrdersBoard { get; private set; }

    /// <summary>Ticket a la izquierda en pantallas anchas (por defecto los productos a
    /// la izquierda).</summary>
    public bool TicketOnLeft => _display?.Preferences.TicketOnLeft == true;

    /// <summary>Panel de pedidos: solo en pantalla ancha, con pedidos y con la
    /// preferencia activa.</summary>
    public bool ShowOrdersPanel =>
        OrdersBoard is not null
        && _display is { IsWideScreen: true, Preferences: { } p }
        && p.ShowOrdersPanel;

    private void InitDisplay(DisplaySettings? display, CatalogFreshness? freshness, IUiDispatcher ui)
    {
        _display = display;
        Freshness = freshness;
        if (display == null) return;

        display.Preferences.PropertyChanged += (_, a) =>
        {
            if (a.PropertyName == nameof(PosPreferences.TicketOnLeft)) OnPropertyChanged(nameof(TicketOnLeft));
            else if (a.PropertyName == nameof(PosPreferences.ShowOrdersPanel)) OnPropertyChanged(nameof(ShowOrdersPanel));
        };
        display.PropertyChanged += OnDisplayChanged;
        // Temas en caliente: los colores calculados por código se recalculan al
        // cambiar el tema.
        display.ThemeChanged += (_, _) => ui.Post(RefreshCatalogColors);
    }

    private void OnDisplayChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Al rotar o redimensionar el panel de pedidos aparece/desaparece según el ancho.
        if (e.PropertyName == nameof(DisplaySettings.IsWideScreen))
            OnPropertyChanged(nameof(ShowOrdersPanel));
    }

    /// <summary>El panel de pedidos puede llegar después de crear esta pantalla.</summary>
    public void AttachOrdersBoard(ServerOrdersViewModel board)
    {
        OrdersBoard = board;
        OnPropertyChanged(nameof(OrdersBoard));
        OnPropertyChanged(nameof(ShowOrdersPanel));
    }

    private void RefreshCatalogColors()
    {
        foreach (var c in Categories) c.RefreshColors();
        foreach (var p in Products) p.RefreshColors();
    }

    /// <summary>Botón "Actualizar datos": refresca el catálogo y avisa del resultado.</summary>
    [RelayCommand]
    private async Task RefreshCatalogAsync()
    {
        if (Freshness == null)
            return;
        // The refresh message is shown in both cases; only the toast kind depends on success.
        var (ok, message) = await Freshness.RefreshAsync();
        _overlay.Toast(message, ok ? ToastKind.Success : ToastKind.Warning);
    }

    [RelayCommand]
    private void OpenOrdersBoard() => _navigation.NavigateTo<ServerOrdersViewModel>();

    /// <summary>Clic en una fila del panel: la selecciona en el pool y abre la pantalla
    /// de pedidos.</summary>
    [RelayCommand]
    private void OpenPanelOrder(ServerOrderRowViewModel? row)
    {
        // The panel may be clicked before a board is attached; in that case nothing happens.
        if (row == null || OrdersBoard == null)
            return;

        OrdersBoard.Select(row);
        _navigation.NavigateTo<ServerOrdersViewModel>();
    }

    /// <summary>Notifica a la barra superior los cambios de nivel del catálogo; el
    /// valor indica si el cambio debe guiar (llegada a la cuadrícula de categorías o
    /// salida de una búsqueda).</summary>
    public event EventHandler<bool>? CatalogLevelChanged;

    /// <summary>Modo categorías o pestañas arriba.</summary>
    public bool IsCategoryMode =>
        (_catalogPrefs?.CatalogView ?? CatalogView.Categories) == CatalogView.Categories;

    /// <summary>Modo categorías: la pantalla empieza en la cuadrícula de categorías.</summary>
    [ObservableProperty]
    public partial bool IsCategoryHome { get; private set; } = true;

    /// <summary>Una sola categoría (virtuales aparte): se elige sola al cargar la
    /// carta y nunca se muestran niveles vacíos.</summary>
    public bool IsSingleCategory =>
        Categories.Count(c => !c.IsVirtual) == 1;

    // --- Niveles del catálogo -------------------------------

    /// <summary>Pestañas del modo clásico.</summary>
    public bool ShowTabs => !IsCategoryMode;

    /// <summary>Nivel 1: cuadrícula de categorías (modo categorías, inicio).</summary>
    public bool ShowCategoryTiles => IsCategoryMode && IsCategoryHome && !HasSearch;

    /// <summary>Cuadrícula de productos: nivel 2 (todos o los de la categoría) y
    /// también en el modo pestañas.</summary>
    public bool ShowProductGrid => !ShowCategoryTiles;

    /// <summary>Cabecera "N categorías" (nivel 1).</summary>
    public bool ShowCategoryHomeHeader => ShowCategoryTiles;

    /// <summary>Cabecera con el nombre de la categoría y su botón volver (nivel 2).</summary>
    public bool ShowCategoryHeader => IsCategoryMode && !IsCategoryHome && !HasSearch;

    /// <summary>Cabecera de resultados del buscador (nivel 2 al escribir).</summary>
    public bool ShowSearchHeader => IsCategoryMode && HasSearch;

    /// <summary>Flecha atrás en el nivel 2 cuando hay varias categorías; con una sola
    /// no hay volver.</summary>
    public bool CanGoBack => ShowCategoryHeader && !IsSingleCategory;

    /// <summary>Chips para saltar a otra categoría sin volver a la cuadrícula.</summary>
    public bool ShowSiblingChips => CanGoBack && CategoryTiles.Count > 1;

    /// <summary>"N categorías" del inicio. Sin ObservableProperty: la cuenta depende
    /// de los datos y OnPropertyChanged se emite desde StampCategoryCounts.</summary>
    public string CategoryCountText =>
        DisplayText.Count(CategoryTiles.Count(c => !c.IsVirtual), "categoría", "categorías");

    /// <summary>"N resultados en toda la carta" del buscador.</summary>
    public string SearchResultsText =>
        Products.Count == 0
            ? "Sin resultados en la carta"
            : DisplayText.Count(Products.Count, "resultado", "resultados") + " en toda la carta";

    /// <summary>Ancho mínimo de tarjeta de categoría según el tamaño preferido.</summary>
    public double CategoryTileMinWidth => TileSize switch
    {
        ProductTileSize.Compact => 170,
        ProductTileSize.Large => 270,
        _ => 220,
    };

    /// <summary>Tope de columnas de la cuadrícula de categorías según el tamaño.</summary>
    public int CategoryTileMaxColumns => TileSize switch
    {
        ProductTileSize.Compact => 6,
        ProductTileSize.Large => 4,
        _ => 5,
    };

    /// <summary>Proporción de la tarjeta de categoría según el tamaño y si se
    /// muestran imágenes.</summary>
    public double CategoryTileAspect => TileSize switch
    {
        ProductTileSize.Compact => ShowImages ? 0.62 : 0.54,
        _ => ShowImages ? 0.68 : 0.60,
    };

    private void InitCatalogNavigation(PosPreferences? preferences, IUiDispatcher ui)
    {
        if (preferences != null)
            preferences.PropertyChanged += (_, a) =>
            {
                if (a.PropertyName == nameof(PosPreferences.CatalogView))
                    ui.Post(OnCatalogViewChanged);
            };
        // Set initially without raising an event, so the first NotifyCatalogLevel fires only on a
        // real change.
        _levelKey = LevelKey();
    }

    [RelayCommand]
    private void BackToCategories() => GoToCategories();

    /// <summary>Vuelve al nivel 1 y avisa a la barra superior. No hace nada si ya está
    /// ahí, fuera del modo categorías o con una sola categoría.</summary>
    public bool GoToCategories()
    {
        // The bool tells the caller whether navigation happened, so a false can fall through to
        // another back action.
        if (!IsCategoryMode || IsCategoryHome || IsSingleCategory)
            return false;

        IsCategoryHome = true;
        // Back on the home level the rail is set to the "All" category, or nothing is selected if
        // there is none.
        MarkCategory(Categories.FirstOrDefault(c => c.IsAll));
        RefreshProducts();
        NotifyCatalogLevel();
        return true;
    }

    /// <summary>Volver atrás: a la cuadrícula de categorías.</summary>
    public bool GoBack() => GoToCategories();

    private void OnCatalogViewChanged()
    {
        // Without a loaded catalog or categories only the level notification runs, so the top bar
        // still learns about the mode change.
        if (_catalog != null && Categories.Count > 0)
        {
            if (IsCategoryMode)
            {
                IsCategoryHome = true;
                PlaceCategoryLevel(null);
            }
            else
            {
                MarkCategory(SelectedCategory ?? Categories[0]);
                RefreshProducts();
            }
        }
        NotifyCatalogLevel();
    }

    /// <summary>Nivel inicial del catálogo: la única categoría, la categoría previa si
    /// se estaba en ella, o la cuadrícula de categorías.</summary>
    private void PlaceCategoryLevel(string? previousId)
    {
        // A single real category always wins, even over a previous id or the home level.
        if (IsSingleCategory)
        {
            // Una sola categoría: a ella, sin cuadrícula de categorías.
            IsCategoryHome = false;
            // First throws if no real category exists; IsSingleCategory being true guarantees
            // exactly one.
            MarkCategory(Categories.First(c => !c.IsVirtual));
        }
        else if (!IsCategoryHome && previousId != null &&
            Categories.FirstOrDefault(c => c.Id == previousId) is { } kept)
        {
            MarkCategory(kept);
        }
        else
        {
            IsCategoryHome = true;
            MarkCategory(Categories.FirstOrDefault(c => c.IsAll));
        }
        RefreshProducts();
    }

    /// <summary>Selección única del rail: el chip marcado sigue a SelectedCategory.</summary>
    private void MarkCategory(CategoryItemViewModel? category)
    {
        foreach (var c in Categories)
            c.IsSelected = ReferenceEquals(c, category);
        SelectedCategory = category;
    }

    /// <summary>Cuenta productos por categoría y rellena la cuadrícula de categorías.</summary>
    private void StampCategoryCounts()
    {
        if (_catalog == null)
        {
            CategoryTiles.ReplaceAll([]);
            return;
        }

        // Solo cuentan los productos de categorías reales.
        var posCategories = Categories.Where(c => !c.IsVirtual).Select(c => c.Id).ToHashSet(StringComparer.Ordinal);
        var posProducts = _catalog.Products.Where(p => posCategories.Contains(p.CategoryId)).ToList();
        var counts = posProducts.GroupBy(p => p.CategoryId, StringComparer.Ordinal)
            .ToDictionary(g => g.Key, g => g.Count(), StringComparer.Ordinal);

        foreach (var category in Categories)
            category.ProductCount = category.IsAll
                ? posProducts.Count
                : category.IsOffers
                    ? posProducts.Count(IsOfferProduct)
                    : category.IsTopSellers
                        ? posProducts.Count(p => _topSellerRank.ContainsKey(p.Id))
                        : counts.GetValueOrDefault(category.Id);

        // Una sola categoría: la carta entera es esa categoría (cuadrícula de una
        // tarjeta no aporta nada, ni la propia categoría ni un "Todos" comodín).
        CategoryTiles.ReplaceAll(IsSingleCategory
            ? []
            : Categories.Where(c => !c.IsAll && c.ProductCount > 0).ToList());
        // CategoryCountText is computed, not stored, so it has to be notified by hand after the
        // tiles change.
        OnPropertyChanged(nameof(CategoryCountText));
    }

    /// <summary>Cuántas unidades hay en el ticket por categoría: contador en cada
    /// tarjeta de categoría.</summary>
    private void StampCategoryQuantities(IReadOnlyDictionary<string, int> quantities)
    {
        if (_catalog == null || Categories.Count == 0)
            return;

        var byCategory = new Dictionary<string, int>(StringComparer.Ordinal);
        // Only catalog products are counted; ticket quantities for ids not in the catalog, and
        // quantities of zero or less, are ignored.
        foreach (var product in _catalog.Products)
            if (quantities.TryGetValue(product.Id, out var quantity) && quantity > 0)
                byCategory[product.CategoryId] = byCategory.GetValueOrDefault(product.CategoryId) + quantity;

        // Las categorías virtuales no llevan contador.
        foreach (var category in Categories)
            category.QuantityInTicket = category.IsVirtual ? 0 : byCategory.GetValueOrDefault(category.Id);
    }

    /// <summary>Tras añadir un producto vuelve a las categorías si la preferencia lo pide.</summary>
    private void AfterProductAdded()
    {
        if (_catalogPrefs?.ReturnToCategoriesAfterAdd == true)
            GoToCategories();
    }

    private void NotifyCatalogLevel()
    {
        OnPropertyChanged(nameof(IsCategoryMode));
        OnPropertyChanged(nameof(ShowTabs));
        OnPropertyChanged(nameof(ShowCategoryTiles));
        OnPropertyChanged(nameof(ShowProductGrid));
        OnPropertyChanged(nameof(ShowCategoryHomeHeader));
        OnPropertyChanged(nameof(ShowCategoryHeader));
        OnPropertyChanged(nameof(ShowSearchHeader));
        OnPropertyChanged(nameof(CanGoBack));
        OnPropertyChanged(nameof(ShowSiblingChips));
        OnPropertyChanged(nameof(SearchResultsText));

        var newKey = LevelKey();
        if (newKey == _levelKey)
            return;

        // Llegar a la cuadrícula de categorías o salir de una búsqueda guía;
        // moverse entre categorías no.
        var guidedArrival = newKey == "home" || (_levelKey == "search" && newKey != "search");
        // Only a change of level key raises CatalogLevelChanged; the true/false argument is
        // computed against the previous key, so _levelKey must be updated after it, never before.
        _levelKey = newKey;
        CatalogLevelChanged?.Invoke(this, guidedArrival);
    }

    private string LevelKey()
    {
        if (!IsCategoryMode)
            return "tabs";
        if (HasSearch)
            return "search";
        // The key embeds the category id, so switching between categories counts as a level
        // change; a null selection gives "cat:" with an empty id.
        return IsCategoryHome ? "home" : $"cat:{SelectedCategory?.Id}";
    }

    /// <summary>
    /// Paginación de la rejilla de productos: por páginas en lugar de scroll, para que
    /// quepan sin desplazarse.
    /// </summary>
    public GridFitSpec ProductGridSpec => GridFit.ForTiles(
        TileMinWidth, TileBaseHeight, TileAspect, TileMaxColumns, ProductSpacing,
        minWidthFloor: 0, minHeightFloor: ShowImages ? 96 : 72, minColumns: 1,
        shrink: 0.72, maxStretch: 1.25) with { PagerHeight = 96 };

    /// <summary>
    /// Paginación de la cuadrícula de categorías (nivel 1).
    /// </summary>
    public GridFitSpec CategoryGridSpec => GridFit.ForTiles(
        CategoryTileMinWidth, 0, CategoryTileAspect, CategoryTileMaxColumns, CategorySpacing,
        minWidthFloor: 0, minHeightFloor: ShowImages ? 96 : 72, minColumns: 2,
        shrink: 0.72, maxStretch: 1.25) with { PagerHeight = 120 };

    private void InitPaging()
    {
        ProductPager.SetSpec(ProductGridSpec);
        CategoryPager.SetSpec(CategoryGridSpec);
        // Each search term and category has its own page key, so the pager can go back to the page
        // it was on.
        Products.CollectionChanged += (_, _) => ProductPager.Show(Products, ProductPageKey());
        CategoryTiles.CollectionChanged += (_, _) => CategoryPager.Show(CategoryTiles, "home");
        // Las tarjetas visibles se vuelven a decorar cada vez que cambia la página.
        ProductPager.Items.CollectionChanged += (_, _) => DecorateTiles(ProductPager.Items);
    }

    /// <summary>Re-mide por si cambia el área de la carta (ventana, posición del ticket).</summary>
    private void UpdateGridSpecs()
    {
        ProductPager.SetSpec(ProductGridSpec);
        CategoryPager.SetSpec(CategoryGridSpec);
    }

    /// <summary>Clave de recorrido: productos de una categoría, de toda la carta
    /// (modo pestañas) o de una búsqueda; al volver a una ya vista, sigue donde quedó.</summary>
    private string ProductPageKey()
    {
        if (HasSearch)
            return "q:" + SearchText.Trim();

        return CategoryPageKey(SelectedCategory);
    }

    /// <summary>Clave de la cuadrícula de una categoría (cf. <see cref="ProductPageKey"/>).</summary>
    private string CategoryPageKey(CategoryItemViewModel? category) =>
        (IsCategoryMode ? "cat:" : "tab:") + category?.Id;

    // === Stock ===========

    /// <summary>El servicio de stock es opcional: sin él no hay badges ni avisos y el
    /// POS se comporta como siempre.</summary>
    public bool HasStockService => _stock != null;

    /// <summary>Nº de ingredientes bajo mínimo: la campanilla de la cabecera se muestra solo
    /// con números ≥ 1. Lo escribe ApplyStock al cambiar el stock.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasLowStock), nameof(LowStockBadgeText), nameof(LowStockTip))]
    public partial int LowStockCount { get; private set; }

    public bool HasLowStock => LowStockCount > 0;

    /// <summary>Badge de la campana: el número, o "9+" si son más.</summary>
    public string LowStockBadgeText => LowStockCount <= 9
        ? LowStockCount.ToString(CultureInfo.InvariantCulture)
        : "9+";

    public string LowStockTip => LowStockCount switch
    {
        0 => "Stock: nada bajo mínimo",
        1 => "Stock: 1 ingrediente bajo mínimo",
        _ => $"Stock: {LowStockCount} ingredientes bajo mínimo",
    };

    private void InitStock(IStockService? stock, ISalesRanking? ranking, IUiDispatcher ui)
    {
        _stock = stock;
        _ranking = ranking;
        if (stock != null)
        {
            // Los cambios de stock llegan por fuera del UI thread.
            stock.Changed += (_, _) => ui.Post(ApplyStock);
            // Applied once right away so the bell and tiles are correct before the first change
            // event.
            ApplyStock();
        }
        PropertyChanged += OnStockRelatedChanged;
    }

    private void OnStockRelatedChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            // A change to the online state triggers a fresh read of stock, since freshness may
            // depend on the connection.
            case nameof(IsOnline):
                ApplyStock();
                break;
            // The top sellers list is refreshed every time that virtual category is selected; the
            // call is not awaited.
            case nameof(SelectedCategory) when SelectedCategory is { IsTopSellers: true }:
                RefreshTopSellersAsync();
                break;
        }
    }

    /// <summary>Actualiza la campanilla y el stock de las tarjetas de productos.</summary>
    private void ApplyStock()
    {
        LowStockCount = _stock?.Current.LowStock.Count ?? 0;
        StampStock(Products);
    }

    private void StampStock(IEnumerable<ProductTileViewModel> tiles)
    {
        if (_stock == null)
            return;

        var view = _stock.Current;
        // With stale stock the tiles still show the last quantities, marked as possibly out of
        // date.
        var stale = !_stock.IsProductStockFresh;
        foreach (var tile in tiles)
        {
            tile.Stock = view.For(tile.Product.Id);
            tile.IsStockStale = stale;
        }
    }

    /// <summary>Validación al añadir: avisa sin bloquear o pide confirmación para vender
    /// sin stock.</summary>
    private async Task<bool> CheckStockBeforeAddAsync(ProductTileViewModel tile)
    {
        if (_stock == null)
            return true;

        var stock = _stock.Current.For(tile.Product.Id);
        var fresh = _stock.IsProductStockFresh;
        // A missing stock record passes a null quantity, and StockRules decides what that means.
        switch (StockRules.Decide(stock?.StockQuantity, tile.QuantityInTicket, fresh))
        {
            case StockDecision.Allow:
                return true;
            case StockDecision.Warn:
                var dato = _stock.Current.ProductsFetchedAt is { } t
                    ? " (dato de las " + DisplayText.Time(t) + ")"
                    : string.Empty;
                _overlay.Toast(
                    $"Según el último stock{dato} no quedan unidades de «{tile.Name}». Se añade igualmente: compruébalo.",
                    ToastKind.Warning);
                return true;
            default:
                // Remaining can go negative once the ticket holds more than the stock; the dialog
                // shows it as 0.
                var disponibles = Math.Max(0L, StockRules.Remaining(stock?.StockQuantity ?? 0, tile.QuantityInTicket));
                var enTicket = tile.QuantityInTicket > 0 ? $" (ya hay {tile.QuantityInTicket} en el ticket)" : string.Empty;
                return await _overlay.ConfirmAsync(
                    "Sin stock",
                    $"Quedan {disponibles} de «{tile.Name}»{enTicket}: ¿vender igualmente?",
                    confirmText: "Vender igualmente",
                    danger: false,
                    cancelText: "Cancelar");
        }
    }

    /// <summary>Muestra los ingredientes bajo mínimo.</summary>
    [RelayCommand]
    private async Task ShowLowStockAsync()
    {
        if (_stock is null)
            return;

        await _overlay.ShowAsync<bool>(new LowStockDialogViewModel(_stock, _sync, _clock));
    }
}
