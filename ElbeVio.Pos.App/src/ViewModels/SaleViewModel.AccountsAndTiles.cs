/*
 * Runs the server-side actions on table and counter accounts and keeps the catalog tiles' look and
 * badges current on the ticket screen. The discount, notes and customer edits all need a
 * connection and send an UpdateAccountRequest that carries the account's Version as
 * ExpectedVersion. The returned copy goes into the ticket through ReplaceIfLoaded. An
 * ORDER_CONFLICT code opens the conflict dialog, and any other PosApiException opens an alert. The
 * tile geometry properties come from the preferences' TileSize and ShowProductImages, and
 * OnCatalogLookChanged re-raises all of them when either changes. InitCatalogVisuals, the
 * constructor's first init step, hooks the preference, image-cache, collection and connectivity
 * events so each tile keeps its image flag, thumbnail and in-ticket quantity badge up to date.
 */
using System;
using Avalonia.Threading;
using Microsoft.Extensions.Logging;
using System.Buffers;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using ElbeVio.Pos.App.Navigation;
using ElbeVio.Pos.App.Controls;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Permissions;
using ElbeVio.Pos.Core.Sales;
using ElbeVio.Pos.Data.Sales;
using ElbeVio.Pos.Data.Storage;
using ElbeVio.Pos.Sync;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>
/// The ticket screen. It shows the catalog tiles and the ticket lines, and it runs the actions on
/// table and counter accounts: discount, notes, cancellation and parking at a table while offline.
/// </summary>
public sealed partial class SaleViewModel : ViewModelBase, INavigationAware, ISectionPage
{
    public async Task DiscountAccountAsync(OpenOrder account)
    {
        ArgumentNullException.ThrowIfNull(account);
        // The connection check comes before authorization, so an offline terminal never asks for a
        // PIN it cannot use.
        if (!IsOnline)
        {
            await _overlay.AlertAsync("Descuento", "El descuento de una cuenta se guarda en el servidor: hace falta conexión.");
            return;
        }

        string title = AccountTitle(account);
        // The authorizer returns the user who approved ApplyDiscount, and that user is sent as
        // TpvUserId below. Null means the action was denied or dismissed, and nothing changes.
        string? actor = await _actions.AuthorizeAsync([TpvAction.ApplyDiscount], "Descuento", "Descuento en la cuenta de " + title.ToLowerInvariant() + ".");
        if (actor == null)
        {
            return;
        }

        var choice = await _overlay.ShowAsync<DiscountChoice>(new DiscountDialogViewModel(
            account.SubtotalCents,
            account.DiscountCents > 0,
            true,
            $"Cuenta #{account.OrderNumber} · {Money.FromCents(account.SubtotalCents).ToDisplayString()}. El porcentaje se guarda en la cuenta y se aplica también a las rondas siguientes."));
        // A dialog result with neither a percent nor Remove is treated like a cancel, so no
        // request is sent.
        if (choice is null || (!choice.Percent.HasValue && !choice.Remove))
        {
            return;
        }

        // Remove is sent as 0 percent. When Remove is false, the guard above ensures that Percent
        // has a value.
        int percent = choice.Remove ? 0 : choice.Percent!.Value;
        try
        {
            // ExpectedVersion is the version the ticket last saw for this account. A mismatch
            // reaches the ORDER_CONFLICT catch below rather than the general one, because the
            // filtered clause is listed first.
            var updated = await _tables.UpdateAsync(account.Id, new UpdateAccountRequest
            {
                TpvUserId = actor,
                ExpectedVersion = account.Version,
                DiscountPercent = percent,
            });
            ReplaceIfLoaded(updated);
            // The toast shows the amount from the updated account the server returned, not an
            // amount computed here. For example, 10 % on a returned DiscountCents of 250 reads
            // "−2,50"-style money text from Money.ToDisplayString.
            _overlay.Toast(
                percent != 0
                    ? $"Descuento del {percent} % en {title.ToLowerInvariant()} · −{Money.FromCents(updated.DiscountCents).ToDisplayString()}"
                    : "Descuento quitado · " + title,
                ToastKind.Success);
        }
        catch (PosApiException ex) when (ex.Code == "ORDER_CONFLICT")
        {
            await ShowConflictAsync(account, ex, "No se ha aplicado el descuento. Repasa la cuenta y vuelve a intentarlo.");
        }
        catch (PosApiException ex)
        {
            await _overlay.AlertAsync("No se ha aplicado el descuento", OrderActionMessages.Describe(ex));
        }
    }

    public async Task EditAccountNotesAsync(OpenOrder account)
    {
        ArgumentNullException.ThrowIfNull(account);
        if (!IsOnline)
        {
            await _overlay.AlertAsync("Notas", "Las notas de una cuenta se guardan en el servidor: hace falta conexión.");
            return;
        }

        string? notes = await _overlay.ShowAsync<string>(new TextDialogViewModel(
            $"Notas de la cuenta #{account.OrderNumber}",
            "Se ven en el tablero de pedidos y en los demás puestos.",
            "Guardar notas",
            account.Notes,
            ["Alergia al gluten", "Celebración", "Mesa con niños", "Prisa"],
            false,
            500));
        // Cancel (null) or text that matches the stored notes after trimming skips the request,
        // and stored null counts as empty. For example, stored "Prisa" and typed " Prisa " compare
        // equal, so nothing is saved.
        if (notes == null || string.Equals(notes.Trim(), account.Notes ?? string.Empty, StringComparison.Ordinal))
        {
            return;
        }

        try
        {
            var updated = await _tables.UpdateAsync(account.Id, new UpdateAccountRequest
            {
                TpvUserId = _session.RequireUser().Id,
                ExpectedVersion = account.Version,
                Notes = new FieldChange<string>(string.IsNullOrWhiteSpace(notes) ? null : notes.Trim()),
            });
            ReplaceIfLoaded(updated);
            _overlay.Toast("Notas de la cuenta guardadas", ToastKind.Success);
        }
        catch (PosApiException ex) when (ex.Code == "ORDER_CONFLICT")
        {
            await ShowConflictAsync(account, ex, "No se han guardado las notas. Vuelve a intentarlo.");
        }
        catch (PosApiException ex)
        {
            await _overlay.AlertAsync("No se han guardado las notas", OrderActionMessages.Describe(ex));
        }
    }

    /// <summary>El cliente de la cuenta: se busca o se escribe y se guarda en la cuenta del servidor.</summary>
    public async Task EditAccountCustomerAsync(OpenOrder account)
    {
        ArgumentNullException.ThrowIfNull(account);
        if (!IsOnline)
        {
            await _overlay.AlertAsync("Cliente", "El cliente de una cuenta se guarda en el servidor: hace falta conexión.");
            return;
        }

        // The customer as the account holds it now. Each patch field below is diffed against this
        // snapshot.
        TicketCustomer? before = TicketCustomer.From(account);
        // The order type given to the dialog is Counter when the account has no table and Table
        // otherwise.
        var outcome = await _overlay.ShowAsync<CustomerDialogResult>(new CustomerDialogViewModel(
            _customers, IsOnline, _clock, before,
            account.TableId is null ? SaleOrderType.Counter : SaleOrderType.Table, null, false,
            "Cliente de la cuenta", AccountTitle(account) + ": el cliente va con la cuenta y el ticket."));
        if (outcome is null)
        {
            return;
        }

        // Each field pairs the old value with the dialog's value. When the dialog removed the
        // customer, Customer is null and every new value is null.
        var patch = new AccountCustomerPatch
        {
            CustomerId = TextFieldChange(before?.CustomerId, outcome.Customer?.CustomerId),
            Name = TextFieldChange(before?.Name, outcome.Customer?.Name),
            Phone = TextFieldChange(before?.Phone, outcome.Customer?.Phone),
            Email = TextFieldChange(before?.Email, outcome.Customer?.Email),
        };
        // With no field changed, no request is sent, so the account version is not used up by an
        // empty update.
        if (!patch.HasChanges)
        {
            return;
        }

        try
        {
            var updated = await _tables.UpdateAsync(account.Id, new UpdateAccountRequest
            {
                TpvUserId = _session.RequireUser().Id,
                ExpectedVersion = account.Version,
                Customer = patch,
            });
            ReplaceIfLoaded(updated);
            _overlay.Toast(outcome.Customer is null ? "Cliente quitado de la cuenta" : "Cliente de la cuenta guardado", ToastKind.Success);
        }
        catch (PosApiException ex) when (ex.Code == "ORDER_CONFLICT")
        {
            await ShowConflictAsync(account, ex, "No se ha guardado el cliente. Vuelve a intentarlo.");
        }
        catch (PosApiException ex)
        {
            await _overlay.AlertAsync("No se ha guardado el cliente", OrderActionMessages.Describe(ex));
        }
    }

    public async Task<bool> CancelAccountAsync(OpenOrder account)
    {
        ArgumentNullException.ThrowIfNull(account);
        // CancelOrderAsync returns null when the cancellation did not go through. When online, the
        // account list is refreshed so the screen shows the server's current state.
        if (await _actions.CancelOrderAsync(ServerOrderRef.From(account), account.Version) is null)
        {
            if (IsOnline)
            {
                await _tables.RefreshAsync();
            }
            return false;
        }

        // Only the account loaded in the ticket is unloaded. The table context is cleared only
        // when no unsent lines remain, so new lines keep their table. Recalculate then refreshes
        // the totals without the account.
        if (Account?.Id == account.Id)
        {
            Account = null;
            if (Lines.Count == 0)
            {
                ClearTableContext();
            }
            Recalculate();
        }
        await _tables.RefreshAsync();
        return true;
    }

    private string AccountTitle(OpenOrder account)
    {
        if (account.TableId == null)
        {
            string? customer = account.CustomerName;
            // A counter account shows its customer name, or "Cuenta #n" when it has no name.
            return string.IsNullOrEmpty(customer) ? $"Cuenta #{account.OrderNumber}" : customer;
        }
        // A table account without a TableName falls back to the name of the table currently
        // selected on the ticket.
        return AccountText.TableTitle(account.TableName ?? Table?.Name);
    }

    /// <summary>Swaps in the server's copy when it is the account loaded in the ticket; a closed one unloads it.</summary>
    private void ReplaceIfLoaded(OpenOrder account)
    {
        if (Account?.Id == account.Id)
        {
            // An account the server reports as no longer open is unloaded instead of kept.
            Account = account.IsOpen ? account : null;
        }
    }

    private async Task ParkAtTableAsync()
    {
        // The caller must have a table selected, because the null-forgiving access assumes one.
        var table = Table!;
        string name = AccountText.TableTitle(table.Name);
        if (!await _overlay.ConfirmAsync(
                "Sin conexión",
                "No se puede mandar a cocina sin conexión. ¿Aparcar lo nuevo en la " + name.ToLowerInvariant() + " en este TPV? Cuando vuelva la red, envíalo a la cuenta de la mesa desde Mesas (no se envía solo).",
                "Aparcar en la mesa",
                false,
                "Cancelar"))
        {
            return;
        }
        // The warning toast appears only when ParkCurrentAsync reports that it parked. A declined
        // confirm or a failed park shows nothing here.
        if (await ParkCurrentAsync(name))
        {
            _overlay.Toast("Aparcado en la " + name.ToLowerInvariant() + " · sin enviar a cocina", ToastKind.Warning);
        }
    }

    /// <summary>
    /// Without preferences, images are shown and tiles use the Normal size.
    /// </summary>
    public bool ShowImages => _catalogPrefs?.ShowProductImages ?? true;

    public ProductTileSize TileSize => _catalogPrefs?.TileSize ?? ProductTileSize.Normal;

    public bool IsCompactTiles => TileSize == ProductTileSize.Compact;

    public bool IsLargeTiles => TileSize == ProductTileSize.Large;

    /// <summary>Tile geometry per look.</summary>
    public double TileMinWidth => TileSize switch
    {
        ProductTileSize.Compact => ShowImages ? 124 : 132,
        ProductTileSize.Large => ShowImages ? 196 : 210,
        _ => ShowImages ? 150 : 170,
    };

    /// <summary>
    /// Each size gets a taller base height when images are off. Normal, for example, is 76 with
    /// images and 92 without.
    /// </summary>
    public double TileBaseHeight => TileSize switch
    {
        ProductTileSize.Compact => ShowImages ? 64 : 72,
        ProductTileSize.Large => ShowImages ? 86 : 112,
        _ => ShowImages ? 76 : 92,
    };

    /// <summary>
    /// The aspect is 0 whenever images are off. With images it is 0.56 for Compact and 0.72 for
    /// Normal and Large.
    /// </summary>
    public double TileAspect => ShowImages ? TileSize switch
    {
        ProductTileSize.Compact => 0.56,
        _ => 0.72,
    } : 0;

    /// <summary>
    /// The column cap depends only on size: 8 for Compact, 6 for Normal and 5 for Large.
    /// </summary>
    public int TileMaxColumns => TileSize switch
    {
        ProductTileSize.Compact => 8,
        ProductTileSize.Large => 5,
        _ => 6,
    };

    /// <summary>Wires the catalog constructor dependencies into the ticket's visual state.</summary>
    private void InitCatalogVisuals(CatalogImageCache? images, PosPreferences? preferences, IUiDispatcher ui)
    {
        _images = images;
        _catalogPrefs = preferences;

        if (preferences != null)
        {
            // Applied live, from preferences: Configuración flips the look while the ticket is open.
            preferences.PropertyChanged += (_, e) =>
            {
                // Only the two look properties trigger a refresh. It runs through ui.Post, not
                // inline in the preference event.
                if (e.PropertyName is nameof(PosPreferences.ShowProductImages) or nameof(PosPreferences.TileSize))
                {
                    ui.Post(OnCatalogLookChanged);
                }
            };
        }

        if (images != null)
        {
            // The cache delivered an image; the tile turns white-and-monogram -> photo.
            images.ImageReady += (_, url) => ui.Post(() => OnImageReady(url));
        }

        // Each collection stamps what its own kind needs.
        Categories.CollectionChanged += (_, _) =>
        {
            // Categories get their look first, then their quantities from the current lines, then
            // any new images are queued.
            DecorateCategories(Categories);
            StampCategoryQuantities(TicketQuantities());
            ScheduleImages(); // a category with a brand-new image downloads in the background
        };
        Products.CollectionChanged += (_, e) =>
        {
            // Stamp the quantities, then the stock, before the product's first paint, so a product that
            // is already in the ticket renders as such from the start.
            var fresh = (e.Action == NotifyCollectionChangedAction.Reset ? Products : e.NewItems?.OfType<ProductTileViewModel>()) ?? Array.Empty<ProductTileViewModel>();
            var fills = fresh.ToList();
            DecorateTiles(fills, TicketQuantities(), loadImages: false);
            StampStock(fills);
        };

        // The ticket lines drive each product tile's little "in the sale" quantity badge.
        Lines.CollectionChanged += (_, e) =>
        {
            // Removed lines stop reporting quantity changes and added lines start, so the badges
            // follow quantity edits as well as adds and removes.
            foreach (var line in e.OldItems?.OfType<CartLineViewModel>() ?? Array.Empty<CartLineViewModel>())
            {
                line.PropertyChanged -= OnCartLineChanged;
            }
            foreach (var line in e.NewItems?.OfType<CartLineViewModel>() ?? Array.Empty<CartLineViewModel>())
            {
                line.PropertyChanged += OnCartLineChanged;
            }
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // A reset carries no old items: attach the handler once to every line that is there now.
                foreach (var line in Lines)
                {
                    // Detaching before attaching keeps a line from being subscribed twice when it
                    // was already hooked.
                    line.PropertyChanged -= OnCartLineChanged;
                    line.PropertyChanged += OnCartLineChanged;
                }
            }
            // Each change to the lines recounts the badges for the products and the categories.
            UpdateTicketQuantities();
        };

        // The catalog may have been cached before connectivity came back: fetch it on the transition.
        PropertyChanged += (_, e) =>
        {
            // Only the change to online matters. Going offline leaves the scheduled downloads
            // alone.
            if (e.PropertyName == nameof(IsOnline) && IsOnline)
            {
                ScheduleImages();
            }
        };
    }

    /// <summary>
    /// Starts the background download of the loaded catalog's images, when images are on.
    /// </summary>
    public void ScheduleImages()
    {
        // Nothing is queued while images are off or before a catalog has loaded.
        if (ShowImages && _catalog != null)
        {
            _images?.Schedule(_catalog);
        }
    }

    /// <summary>Applies an image look change to the categories and every tile already on the screen.</summary>
    private void OnCatalogLookChanged()
    {
        OnPropertyChanged(nameof(ShowImages));
        OnPropertyChanged(nameof(TileSize));
        OnPropertyChanged(nameof(IsCompactTiles));
        OnPropertyChanged(nameof(IsLargeTiles));
        OnPropertyChanged(nameof(TileMinWidth));
        OnPropertyChanged(nameof(TileBaseHeight));
        OnPropertyChanged(nameof(TileAspect));
        OnPropertyChanged(nameof(TileMaxColumns));
        OnPropertyChanged(nameof(CategoryTileMinWidth));
        OnPropertyChanged(nameof(CategoryTileMaxColumns));
        OnPropertyChanged(nameof(CategoryTileAspect));
        OnPropertyChanged(nameof(ProductGridSpec));
        OnPropertyChanged(nameof(CategoryGridSpec));
        // The pager specs are updated in place, after the bound geometry properties have been
        // re-raised.
        UpdateGridSpecs();                                                 // every tile's own spec, in place
        DecorateCategories(Categories);
        // Every product tile gets the new flag, but only the tiles on the current page load
        // bitmaps, as the next line does.
        DecorateTiles(Products, loadImages: false);
        DecorateTiles(ProductPager.Items);                                 // the current page also loads its images
        ScheduleImages(); // turning images back on starts the downloads that were skipped
    }

    /// <summary>An image just landed on disk: update the categories and tiles on the page that use it.</summary>
    private void OnImageReady(string url)
    {
        if (!ShowImages)
        {
            return;
        }
        // The trimmed ImageUrl is compared ordinally with the delivered url. Among products, only
        // the tiles on the current page are touched.
        DecorateCategories(Categories.Where(c => string.Equals(c.ImageUrl?.Trim(), url, StringComparison.Ordinal)));
        DecorateTiles(ProductPager.Items.Where(p => string.Equals(p.ImageUrl?.Trim(), url, StringComparison.Ordinal)));
    }

    /// <summary>Refreshes each category's show flag and loads its bitmap when it has none yet.</summary>
    private void DecorateCategories(IEnumerable<CategoryItemViewModel> categories)
    {
        bool show = ShowImages;
        // The input is copied with ToList before the loop, so a lazy filter over Categories is
        // evaluated once before the tiles are changed.
        foreach (var category in categories.ToList())
        {
            category.ShowImages = show;
            if (show && category.Thumbnail == null)
            {
                if (category.ImageUrl is { } url)
                {
                    LoadThumbnail(url, bitmap => category.Thumbnail = bitmap);
                }
            }
        }
    }

    /// <summary>
    /// Refreshes each tile's show flag and, when needed, fetches its bitmap — sync if it is already
    /// cached, on the background pool if it is still on disk.
    /// </summary>
    private void DecorateTiles(IEnumerable<ProductTileViewModel> tiles, IReadOnlyDictionary<string, int>? quantities = null, bool loadImages = true)
    {
        bool show = ShowImages;
        foreach (var tile in tiles.ToList())
        {
            tile.ShowImages = show;
            if (quantities != null)
            {
                // GetValueOrDefault gives 0 for products not in the ticket, which clears a badge
                // left over from before.
                tile.QuantityInTicket = quantities.GetValueOrDefault(tile.Product.Id);
            }
            if (loadImages && show && tile.Thumbnail == null)
            {
                if (tile.ImageUrl is { } url)
                {
                    LoadThumbnail(url, bitmap => tile.Thumbnail = bitmap);
                }
            }
        }
    }

    /// <summary>
    /// Loads one bitmap: from memory when it is cached, from disk in the background when it is stored.
    /// Otherwise the image-ready event brings it later.
    /// </summary>
    private void LoadThumbnail(string url, Action<Avalonia.Media.Imaging.Bitmap?> apply)
    {
        if (_images == null)
        {
            return;
        }
        // A bitmap already in memory is applied at once, on the calling thread.
        var cached = _images.TryGetBitmap(url);
        if (cached != null)
        {
            apply(cached);
            return;
        }
        // An image that is not on disk yet is left for the ImageReady event, which calls
        // OnImageReady once it lands.
        if (!_images.IsStored(url))
        {
            return;
        }
        // The task is not awaited, so the bitmap is applied later through the callback.
        _ = LoadThumbnailAsync(url, apply); // on the background pool
    }

    private async Task LoadThumbnailAsync(string url, Action<Avalonia.Media.Imaging.Bitmap?> apply)
    {
        var bitmap = await _images!.GetBitmapAsync(url);
        // ShowImages is checked again after the await because the look may have changed while the
        // file was loading.
        if (bitmap != null && ShowImages) // the user may have turned the look off in the meantime
        {
            apply(bitmap);
        }
    }

    private void OnCartLineChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(CartLineViewModel.Quantity))
        {
            UpdateTicketQuantities();
        }
    }

    /// <summary>
    /// Sums the quantity per product across all lines, and skips lines without a ProductId. For
    /// example, two "p1" lines of 2 and 3 give p1 → 5.
    /// </summary>
    private Dictionary<string, int> TicketQuantities()
    {
        var quantities = new Dictionary<string, int>(StringComparer.Ordinal);
        foreach (var line in Lines)
        {
            if (line.ProductId is not { } productId)
            {
                continue;
            }
            quantities[productId] = quantities.GetValueOrDefault(productId) + line.Quantity;
        }
        return quantities;
    }

    /// <summary>
    /// Recounts what the ticket holds of each product and pushes it to the product tiles and the categories.
    /// </summary>
    private void UpdateTicketQuantities()
    {
        // One count is shared by the product tiles and the categories, so both show the same
        // totals.
        var quantities = TicketQuantities();
        foreach (var tile in Products)
        {
            tile.QuantityInTicket = quantities.GetValueOrDefault(tile.Product.Id);
        }
        StampCategoryQuantities(quantities);
    }

    private IReadOnlyList<AccountLineViewModel> _accountLines = Array.Empty<AccountLineViewModel>();

    public BulkObservableCollection<CategoryItemViewModel> Categories { get; } = new();

    public BulkObservableCollection<ProductTileViewModel> Products { get; } = new();

    public ObservableCollection<CartLineViewModel> Lines { get; } = new();

    [ObservableProperty]
    public partial IReadOnlyList<TicketRoundViewModel> Rounds { get; private set; } = Array.Empty<TicketRoundViewModel>();

    /// <summary>
    /// HasSearch is re-raised along with SearchText, because it is derived from it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSearch))]
    private string searchText = string.Empty;

    [ObservableProperty]
    private string levelTitle = string.Empty;

    [ObservableProperty]
    private string levelSubtitle = string.Empty;

    [ObservableProperty]
    private string levelHint = string.Empty;

    [ObservableProperty]
    private string levelBand = string.Empty;

    [ObservableProperty]
    private string levelPrice = string.Empty;

    [ObservableProperty]
    private string levelStatus = string.Empty;

    [ObservableProperty]
    private string receivableButtonLabel = "Cobrar";

    private string _levelKey = string.Empty;

    /// <summary>The category tiles shown at the category level.</summary>
    public BulkObservableCollection<CategoryItemViewModel> CategoryTiles { get; } = new();

    [ObservableProperty]
    private bool categoryLevelEmpty = true;

    /// <summary>The category or virtual pill being shown; its change refreshes the top sellers.</summary>
    [ObservableProperty]
    public partial CategoryItemViewModel? SelectedCategory { get; private set; }

    private static bool IsOfferProduct(CatalogProduct product) => product.IsOffer;

    /// <summary>The product area's fit.</summary>
    public FitPager<ProductTileViewModel> ProductPager { get; } = new(
        GridFit.ForTiles(preferredWidth: 150, baseHeight: 76, aspect: 0.72, maxColumns: 6, spacing: ProductSpacing, minWidthFloor: 0, minHeightFloor: 96));

    /// <summary>The category area owns its own fit, with up to two lines.</summary>
    public FitPager<CategoryItemViewModel> CategoryPager { get; } = new(
        GridFit.ForTiles(preferredWidth: 220, baseHeight: 0, aspect: 0.68, maxColumns: 5, spacing: CategorySpacing, minWidthFloor: 0, minHeightFloor: 96));

    /// <summary>productId to its rank among the top sellers.</summary>
    private Dictionary<string, int> _topSellerRank = new(StringComparer.Ordinal);

    /// <summary>
    /// Only images, stock, ranking, display and freshness are optional. The others are required
    /// services stored in fields.
    /// </summary>
    public SaleViewModel(
        ICatalogService catalogService,
        PosSession session,
        IOverlayService overlay,
        CheckoutService checkout,
        TimeProvider clock,
        IUiDispatcher ui,
        ParkedTickets parked,
        ISyncStatus sync,
        ITableAccountsService tables,
        INavigationService navigation,
        PinLockout lockout,
        CartBackupService backup,
        ICustomerDirectory customers,
        OrderActionsFlow actions,
        ILogger<SaleViewModel> log,
        InvoiceCustomerService invoiceCustomers,
        CatalogImageCache? images = null,
        IStockService? stock = null,
        ISalesRanking? ranking = null,
        DisplaySettings? display = null,
        CatalogFreshness? freshness = null)
    {
        _log = log;
        _invoiceCustomers = invoiceCustomers;
        _backup = backup;
        _customers = customers;
        _actions = actions;
        _catalogService = catalogService;
        _session = session;
        _overlay = overlay;
        _checkout = checkout;
        _clock = clock;
        _parked = parked;
        _sync = sync;
        _tables = tables;
        _navigation = navigation;
        _lockout = lockout;

        // InitCatalogVisuals runs before the other init steps, so its Lines handler, which updates
        // the badges, is subscribed before the Recalculate handler below.
        InitCatalogVisuals(images, checkout.Preferences, ui);
        InitCatalogNavigation(checkout.Preferences, ui);
        InitPaging();
        InitStock(stock, ranking, ui);
        InitDisplay(display, freshness, ui);

        // The starting state is read from the current snapshot. Later changes arrive through
        // Changed and are posted to the UI.
        IsOnline = sync.Current.Connection == ConnectionState.Online;
        sync.Changed += (_, snapshot) => ui.Post(() => IsOnline = snapshot.Connection == ConnectionState.Online);
        tables.AccountsChanged += (_, _) => ui.Post(OnAccountsChanged);
        // A catalog change starts a reload without awaiting it, posted so that it begins through
        // the UI dispatcher.
        catalogService.CatalogChanged += (_, _) => ui.Post(() => { _ = LoadCatalogAsync(); });
        // Any session change re-raises the properties that depend on the user, and rebuilds the
        // account lines when an account is loaded.
        session.PropertyChanged += (_, _) =>
        {
            OnPropertyChanged(nameof(CanApplyDiscount));
            OnPropertyChanged(nameof(TicketSubtitle));
            OnPropertyChanged(nameof(CanRemoveSentLines));
            if (Account != null)
            {
                RebuildAccountLines();
            }
        };
        parked.PropertyChanged += (_, _) =>
        {
            OnPropertyChanged(nameof(ParkedCount));
            OnPropertyChanged(nameof(HasParked));
        };
        // Each change to the lines recalculates the totals, and the call below sets them once at
        // construction.
        Lines.CollectionChanged += (_, _) => Recalculate();
        Recalculate();
    }

    public PosSection Section => PosSection.Sale;

    /// <summary>
    /// Whitespace-only search text counts as no search.
    /// </summary>
    public bool HasSearch => !string.IsNullOrWhiteSpace(SearchText);
}
