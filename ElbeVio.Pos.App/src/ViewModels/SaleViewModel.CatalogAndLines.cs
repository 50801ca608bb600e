/*
 * Runs the catalog and cart side of the sale screen. On arrival it can show a toast for a
 * recovered ticket, loads the local catalog if none is held, and refreshes the parked tickets and
 * freshness. LoadCatalogAsync rebuilds the category pills, with virtual pills first, and then
 * either places the category level or selects a category, which leads to RefreshProducts.
 * RefreshProducts filters and orders the catalog products into tiles, and a tap on a tile goes to
 * AddProductAsync. AddProductAsync checks stock and asks for modifiers, then AddLine merges the
 * product into a matching line or appends a new one. SelectLine keeps a single highlighted line
 * across the cart and the account grid.
 */
using System.ComponentModel;
using ElbeVio.Pos.App.Navigation;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Sales;
using ElbeVio.Pos.Data.Storage;
using ElbeVio.Pos.Sync;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ElbeVio.Pos.App.ViewModels;

public sealed partial class SaleViewModel : ViewModelBase, INavigationAware, ISectionPage
{
    /// <summary>
    /// Setting the banner text also raises a change for HasBanner, which depends only on whether
    /// the text is null.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasBanner))]
    public partial string? BannerText { get; private set; }

    [ObservableProperty]
    public partial bool BannerIsWarning { get; private set; }

    public bool BannerIsNotPrinted { get; private set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasKitchenNotice))]
    public partial string? KitchenNotice { get; private set; }

    [ObservableProperty]
    public partial bool KitchenNoticeIsWarning { get; private set; }

    public bool HasKitchenNotice => KitchenNotice is not null;

    /// <summary>
    /// Each change to the printing flag makes ReprintLastCommand re-evaluate whether it can run.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ReprintLastCommand))]
    public partial bool IsPrinting { get; private set; }

    public bool HasBanner => BannerText is not null;

    public string? LastInvoiceNumber { get; private set; }

    public async Task OnNavigatedToAsync()
    {
        // A toast appears only when the backup returns a recovered-ticket notice; it shows the
        // item count and the total, formatted from cents.
        if (_backup.TakeRecoveredNotice() is { } recovered)
        {
            _overlay.Toast(
                $"Se ha recuperado el ticket que estaba en curso ({DisplayText.Count(recovered.ItemCount, "artículo", "artículos")}, "
                + $"{Money.FromCents(recovered.TotalCents).ToDisplayString()}): está en Aparcados como «Recuperado».",
                ToastKind.Warning);
        }

        // Both are raised on every arrival so bindings re-read these computed values.
        OnPropertyChanged(nameof(CanApplyDiscount));
        OnPropertyChanged(nameof(TicketSubtitle));

        // The catalog loads only while none is held, so a failed earlier load, which left it null,
        // is tried again on the next navigation.
        if (_catalog is null)
        {
            await LoadCatalogAsync();
        }

        await RefreshParkedAsync();

        // Freshness is optional and is reloaded only when present.
        if (Freshness is not null)
        {
            await Freshness.ReloadAsync();
        }
    }

    public async Task RefreshParkedAsync()
    {
        // Reload from the device; tickets that expired with the day's close are announced.
        try
        {
            // RefreshAsync returns how many parked tickets expired; a toast is shown only when
            // that count is positive.
            var expired = await _parked.RefreshAsync(default);
            if (expired > 0)
            {
                _overlay.Toast(ExpiredText(expired), ToastKind.Warning);
            }
        }
        catch (PosException ex)
        {
            _overlay.Toast("No se pudieron leer los tickets aparcados: " + ex.Message, ToastKind.Error);
        }
    }

    /// <summary>
    /// 1 gives the singular sentence, and 3 gives "3 tickets aparcados han caducado…". A value of 0
    /// would take the plural form, but RefreshParkedAsync only calls this when the count is above
    /// 0.
    /// </summary>
    public static string ExpiredText(int expired) => expired == 1
        ? "1 ticket aparcado ha caducado con el cierre de caja."
        : $"{expired} tickets aparcados han caducado con el cierre de caja.";

    public async Task LoadCatalogAsync()
    {
        _catalog = await _catalogService.GetLocalAsync(CancellationToken.None);

        // Without a local catalog, the problem text is set, pills and products are emptied and
        // counts are stamped, so the screen shows an empty state.
        if (_catalog is null)
        {
            CatalogProblem = "No hay carta descargada. Conecta el equipo a Internet.";
            Categories.ReplaceAll([]);
            Products.ReplaceAll([]);
            StampCategoryCounts();
            NotifyCatalogLevel();
            return;
        }

        CatalogProblem = null;
        // The previous selection id and the single-category flag are captured before the pills are
        // rebuilt, so the selection can be restored afterwards.
        var previous = SelectedCategory?.Id;
        var wasSingle = IsSingleCategory;
        // Only visible categories that own at least one product become pills, ordered by SortOrder
        // and then by name in the current culture.
        var productCategories = _catalog.Products.Select(p => p.CategoryId).ToHashSet(StringComparer.Ordinal);
        var categories = _catalog.Categories
            .Where(c => c.IsVisible && productCategories.Contains(c.Id))
            .OrderBy(c => c.SortOrder)
            .ThenBy(c => c.Name, StringComparer.CurrentCulture)
            .Select(c => new CategoryItemViewModel(c, SelectCategory))
            .ToList();

        await LoadTopSellersAsync();

        // Virtual pills are placed ahead of the real categories, so their indices come first in
        // the order RefreshProducts uses.
        Categories.ReplaceAll(VirtualPills(categories).Concat(categories).ToList());
        StampCategoryCounts();
        if (IsCategoryMode)
        {
            // When the catalog previously had a single category, no earlier category is passed
            // back, so the level is placed as for a fresh start.
            PlaceCategoryLevel(wasSingle ? null : previous);
            NotifyCatalogLevel();
            return;
        }

        // Outside category mode the previous pill is found again by id, falling back to the first
        // pill, and its remembered product page is kept.
        SelectCategoryCore(Categories.FirstOrDefault(c => c.Id == previous) ?? Categories[0], resetPage: false);
    }

    /// <summary>
    /// A user tap forgets the remembered product page of that category; catalog reloads go through
    /// SelectCategoryCore without resetting it.
    /// </summary>
    public void SelectCategory(CategoryItemViewModel category) => SelectCategoryCore(category, resetPage: true);

    private void SelectCategoryCore(CategoryItemViewModel category, bool resetPage)
    {
        ArgumentNullException.ThrowIfNull(category);
        if (resetPage)
        {
            ProductPager.Forget(CategoryPageKey(category));
        }
        IsCategoryHome = false;
        MarkCategory(category);
        if (HasSearch)
        {
            // Navigating from a search clears it; the grid refresh comes from the SearchText change.
            SearchText = string.Empty;
            return;
        }
        RefreshProducts();
        NotifyCatalogLevel();
    }

    [RelayCommand] private void ClearSearch() => SearchText = string.Empty;

    /// <summary>Opens <b>or closes</b> the on-screen keyboard.</summary>
    [RelayCommand]
    private void ToggleKeyboard() => IsKeyboardOpen = !IsKeyboardOpen;

    /// <summary>A key of the on-screen keyboard. <c>enter</c> applies the Enter speed path, <c>back</c> is a
    /// backspace, <c>clear</c> empties the field, <c>space</c> types a blank and anything else is a text
    /// fragment.</summary>
    [RelayCommand]
    public async Task SearchKeyAsync(string? key)
    {
        switch (key)
        {
            // A null or empty key does nothing.
            case null or "":
                return;
            case "back":
                SearchBackspace();
                return;
            case "clear":
                SearchText = string.Empty;
                return;
            case "space":
                TypeSearch(" ");
                return;
            case "enter":
                await SubmitSearchAsync();
                return;
            default:
                TypeSearch(key);
                return;
        }
    }

    /// <summary>Appends typed text to the search, up to 60 characters. Control characters and a leading blank
    /// are ignored.</summary>
    public void TypeSearch(string? text)
    {
        // With "pizz" in the search, "a" is appended. A blank typed into an empty search is
        // dropped. With 58 characters, a 3-character fragment is rejected whole rather than cut to
        // fit.
        if (string.IsNullOrEmpty(text) || text.Any(char.IsControl))
        {
            return;
        }
        if (SearchText.Length + text.Length > 60 || (SearchText.Length == 0 && string.IsNullOrWhiteSpace(text)))
        {
            return;
        }
        SearchText += text;
    }

    /// <summary>
    /// Returns false on an empty search, when there is nothing to remove.
    /// </summary>
    public bool SearchBackspace()
    {
        if (SearchText.Length == 0)
        {
            return false;
        }
        // Removes the last UTF-16 character; the change to SearchText drives the grid refresh.
        SearchText = SearchText[..^1];
        return true;
    }

    /// <summary>Esc closes the search: back to the categories. False when there is nothing to close, so the
    /// escape falls through to the other screens.</summary>
    public bool EscapeSearch()
    {
        if (!HasSearch && !IsKeyboardOpen)
        {
            return false;
        }
        SearchText = string.Empty;
        IsKeyboardOpen = false;
        return true;
    }

    /// <summary>Enter speed path: a single hit is added to the cart (same tap rules, modifiers first). False when
    /// there is nothing to add, so the key falls through.</summary>
    public async Task<bool> SubmitSearchAsync()
    {
        if (SingleSearchResult is not { } tile)
        {
            return false;
        }
        // The search is cleared before the add, so it stays cleared even if stock blocks the
        // product or the modifier dialog is cancelled.
        SearchText = string.Empty;
        await AddProductAsync(tile);
        return true;
    }
    private void RefreshProducts()
    {
        if (_catalog is null)
        {
            Products.ReplaceAll([]);
            NoProductsFound = false;
            return;
        }

        // Prices and availability are worked out against local time in the restaurant's timezone.
        var clock = LocalClock.For(_clock, _catalog.Restaurant.Timezone);
        // Holds the ids of products that own any modifier group. A tile is flagged only if
        // GroupsFor also returns at least one group.
        var groups = _catalog.ModifierGroups.Select(g => g.ProductId).ToHashSet(StringComparer.Ordinal);
        // Only the real (non-virtual) categories expose their products.
        var visibleCategories = Categories.Where(c => !c.IsVirtual).ToDictionary(c => c.Id, StringComparer.Ordinal);
        // Maps each pill id to its position, so products from mixed categories (search, offers,
        // top sellers) follow the pill order.
        var order = Categories.Select((c, i) => (c.Id, i)).ToDictionary(x => x.Id, x => x.i, StringComparer.Ordinal);
        var search = SearchText.Trim();

        var category = SelectedCategory;
        if (search.Length == 0 && IsCategoryMode && IsCategoryHome)
        {
            // Category home with no search shows only the pills.
            Products.ReplaceAll([]);
            NoProductsFound = false;
            OnPropertyChanged(nameof(SingleSearchResult));
            OnPropertyChanged(nameof(SearchHint));
            return;
        }

        // Only products of real pills are eligible. A search ignores the selected category and
        // matches names across all of them.
        var source = _catalog.Products.Where(p => visibleCategories.ContainsKey(p.CategoryId));
        if (search.Length > 0)
        {
            source = source.Where(p => TextSearch.Matches(p.Name, search));
        }
        else if (category is not null && category.IsOffers)
        {
            source = source.Where(IsOfferProduct);
        }
        else if (category is not null && category.IsTopSellers)
        {
            source = source.Where(p => _topSellerRank.ContainsKey(p.Id));
        }
        else if (category is not null && !category.IsVirtual)
        {
            source = source.Where(p => string.Equals(p.CategoryId, category.Id, StringComparison.Ordinal));
        }
        // Only for top sellers with no search are tiles ordered by rank first, and unranked
        // products get int.MaxValue. Every other case uses key 0, so category order decides. With
        // ranks A=0 and B=1, A comes before B whatever their categories.
        var byRank = search.Length == 0 && category is not null && category.IsTopSellers;
        Products.ReplaceAll(source
            .OrderBy(p => byRank ? _topSellerRank.GetValueOrDefault(p.Id, int.MaxValue) : 0)
            .ThenBy(p => order.GetValueOrDefault(p.CategoryId, int.MaxValue))
            .ThenBy(p => p.SortOrder)
            .ThenBy(p => p.Name, StringComparer.CurrentCulture)
            .Select(p => new ProductTileViewModel(
                p, ProductRules.UnitPriceCents(p, clock),
                ProductRules.UnavailableReason(p, clock), groups.Contains(p.Id) && ProductRules.GroupsFor(_catalog, p.Id).Count > 0, visibleCategories[p.CategoryId].Color,
                AddProductAsync))
            .ToList());
        // The "nothing found" state applies only to an empty search result, never to an empty
        // category.
        NoProductsFound = Products.Count == 0 && search.Length > 0;
        OnPropertyChanged(nameof(SingleSearchResult));
        OnPropertyChanged(nameof(SearchHint));
    }

    public async Task AddProductAsync(ProductTileViewModel tile)
    {
        ArgumentNullException.ThrowIfNull(tile);
        // A tap on an unsellable tile, or with no catalog, does nothing.
        if (_catalog is null || !tile.IsSellable)
        {
            return;
        }

        if (!await CheckStockBeforeAddAsync(tile))
        {
            return;
        }

        var modifiers = (IReadOnlyList<SaleModifierDraft>)[];
        var groups = ProductRules.GroupsFor(_catalog, tile.Product.Id);
        // Products with modifier groups open the dialog first; a null result means it was
        // cancelled, and no line is added.
        if (groups.Count > 0)
        {
            var chosen = await _overlay.ShowAsync<IReadOnlyList<SaleModifierDraft>>(new ModifierDialogViewModel(tile.Product, tile.UnitPriceCents, groups, null, null));
            if (chosen is null)
            {
                return;
            }
            modifiers = chosen;
        }

        // The unit price comes from the tile, as it was computed at its last refresh.
        AddLine(tile.Product.Id, tile.Product.Name, tile.UnitPriceCents, tile.Product.TaxRate, modifiers, tile.Product.KdsRouting);
        AfterProductAdded();
    }

    public CartLineViewModel AddLine(string productId, string name, long unitPriceCents, double taxRate,
        IReadOnlyList<SaleModifierDraft> modifiers, string? kdsRouting = null)
    {
        // Adding a product clears an informational banner; a warning banner, or any banner while
        // printing, stays.
        if (!BannerIsWarning && !IsPrinting) DismissBanner();

        // If a line has the same product, unit price and modifiers, its increment command runs and
        // it is selected instead of a new line being created.
        if (Lines.FirstOrDefault(l => l.IsSameAs(productId, unitPriceCents, modifiers)) is { } existing)
        {
            existing.IncrementCommand.Execute(null);
            SelectLine(existing);
            return existing;
        }

        // An explicit routing wins; otherwise the product's routing is looked up in the catalog,
        // and it is null if the product is not found.
        var routing = kdsRouting ?? RoutingOf(productId);
        // The line calls back to recalculate totals when it changes, and to remove or select
        // itself.
        var line = new CartLineViewModel(productId, name, unitPriceCents, taxRate, modifiers, 1,
            _ => Recalculate(), RemoveLine, SelectLine, routing) { HasOptionGroups = HasOptionGroups(productId) };
        // The order's start time is stamped when the first line lands.
        _startedAt ??= _clock.GetLocalNow();
        Lines.Add(line);
        SelectLine(line);
        return line;
    }

    /// <summary>True when the product has modifier groups to choose.</summary>
    private bool HasOptionGroups(string? productId) =>
        productId is not null && _catalog is not null && ProductRules.GroupsFor(_catalog, productId).Count > 0;

    /// <summary>Reopens the modifier choice for the selected line; a product without groups gets the note
    /// editor instead.</summary>
    [RelayCommand]
    private async Task EditLineOptionsAsync()
    {
        var line = SelectedLine;
        // Stops if the selection no longer refers to a line that is still in the cart.
        if (line is null || _catalog is null || line.ProductId is null || !Lines.Contains(line))
        {
            return;
        }

        var product = _catalog.Products.FirstOrDefault(p => string.Equals(p.Id, line.ProductId, StringComparison.Ordinal));
        var groups = product is null ? (IReadOnlyList<CatalogModifierGroup>)[] : ProductRules.GroupsFor(_catalog, product.Id);
        // A product missing from the catalog, or one with no groups, falls back to the note
        // editor.
        if (product is null || groups.Count == 0)
        {
            await EditNoteAsync();
            return;
        }

        var dialog = new ModifierDialogViewModel(product, line.UnitPriceCents, groups, line.Modifiers, line.Notes);
        var chosen = await _overlay.ShowAsync<IReadOnlyList<SaleModifierDraft>>(dialog);
        // The line is checked again after the dialog, because it may have been removed while the
        // dialog was open.
        if (chosen is null || !Lines.Contains(line))
        {
            return;
        }
        line.ChangeOptions(chosen, dialog.Note);
    }

    private string? RoutingOf(string? productId) => productId is null
        ? null
        : _catalog?.Products.FirstOrDefault(p => string.Equals(p.Id, productId, StringComparison.Ordinal))?.KdsRouting;

    private void RemoveLine(CartLineViewModel line)
    {
        // The index is captured before removal, so the selection moves to the line that took its
        // place, or to the new last line. Removing index 2 of 3 lines selects index 1.
        var index = Lines.IndexOf(line);
        Lines.Remove(line);
        if (ReferenceEquals(SelectedLine, line))
        {
            SelectLine(Lines.Count == 0 ? null : Lines[Math.Min(index, Lines.Count - 1)]);
        }
    }

    private void SelectLine(CartLineViewModel? line)
    {
        // Every cart line is updated, so only the given line, if any, stays highlighted.
        foreach (var l in Lines)
        {
            l.IsSelected = ReferenceEquals(l, line);
        }
        if (line is not null)
        {
            // Only one line is highlighted at a time; the account grid yields the highlight.
            foreach (var accountLine in _accountLines)
            {
                accountLine.IsSelected = false;
            }
            SelectedAccountLine = null;
        }
        SelectedLine = line;
    }

    [RelayCommand]
    private void SetCounter()
    {
        // Counter and takeaway both release any table before the order type is set.
        ReleaseTable();
        OrderType = SaleOrderType.Counter;
    }

    [RelayCommand]
    private void SetTakeaway()
    {
        ReleaseTable();
        OrderType = SaleOrderType.Takeaway;
    }

    [RelayCommand]
    private async Task SetDeliveryAsync()
    {
        ReleaseTable();
        // Delivery does not set OrderType here; it opens the customer dialog with
        // SaleOrderType.Delivery.
        await OpenCustomerDialogAsync(SaleOrderType.Delivery);
    }

    [RelayCommand]
    private async Task EditNoteAsync()
    {
        var line = SelectedLine;
        if (line is null)
        {
            return;
        }
        // The dialog opens with the line's current note and a set of preset phrases.
        var note = await _overlay.ShowAsync<string>(new TextDialogViewModel(
            $"Nota para {line.Name}",
            "Se imprime en el ticket y llega a cocina con la línea.", "Guardar nota", line.Notes,
            ["Sin sal", "Sin cebolla", "Sin gluten", "Poco hecho", "Al punto", "Muy hecho", "Para compartir", "Sin hielo"], false, 200));
        // A null result leaves the note unchanged, and a blank result clears it to null. Totals
        // are recalculated after any saved change.
        if (note is not null)
        {
            line.Notes = string.IsNullOrWhiteSpace(note) ? null : note;
            Recalculate();
        }
    }

    /// <summary>The open account's customer is edited in the account; without one the customer dialog
    /// opens.</summary>
    [RelayCommand]
    private async Task EditCustomerAsync()
    {
        if (Account is { } account)
        {
            await EditAccountCustomerAsync(account);
            return;
        }

        await OpenCustomerDialogAsync(null);
    }
}
