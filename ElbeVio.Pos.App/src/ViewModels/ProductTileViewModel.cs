/*
 * Presents one catalog product as a sales-grid tile. Product, unit price, unavailable reason,
 * modifiers flag and color are fixed at construction. Stock, the stale flag, thumbnail, image
 * visibility and quantity in the ticket are mutable inputs. Every derived text and flag is
 * computed on each read, so the view refreshes them only through the NotifyPropertyChangedFor
 * lists on those inputs. Any new dependency on an input must be added to that input's list. Adding
 * to the ticket goes through the owner's callback, which runs only while the product is sellable.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Sales;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>
/// One product tile on the sales grid: price, offer and combo badges, stock
/// state, thumbnail and how many units are already in the ticket.
/// </summary>
public sealed partial class ProductTileViewModel : ObservableObject
{
    private readonly Func<ProductTileViewModel, Task> _add;

    /// <summary>
    /// Stock and quantity in the ticket both feed StockRules, so their notify lists must stay in
    /// step. Quantity also raises IsInTicket and QuantityInTicketText.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(
        nameof(StockLevel),
        nameof(IsStockOut),
        nameof(IsStockLow),
        nameof(StockRemaining),
        nameof(IsOff),
        nameof(StateText),
        nameof(StockText),
        nameof(HintText),
        nameof(HintIsBrand),
        nameof(ShowOfferBadge),
        nameof(ShowComboBadge),
        nameof(ShowOptionsHint),
        nameof(OriginalPriceText),
        nameof(HasOriginalPrice)
    )]
    private ProductStock _stock;

    /// <summary>
    /// Only StockText reads the stale flag, and it adds the "sin actualizar" suffix.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StockText))]
    private bool _isStockStale;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasThumbnail), nameof(ShowPlaceholder))]
    private Bitmap _thumbnail;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasThumbnail), nameof(ShowPlaceholder), nameof(IsTextOnly))]
    private bool _showImages;

    [ObservableProperty]
    [NotifyPropertyChangedFor(
        nameof(IsInTicket),
        nameof(QuantityInTicketText),
        nameof(StockLevel),
        nameof(IsStockOut),
        nameof(IsStockLow),
        nameof(StockRemaining),
        nameof(IsOff),
        nameof(StateText),
        nameof(StockText),
        nameof(HintText),
        nameof(HintIsBrand),
        nameof(ShowOfferBadge),
        nameof(ShowComboBadge),
        nameof(ShowOptionsHint),
        nameof(OriginalPriceText),
        nameof(HasOriginalPrice)
    )]
    private int _quantityInTicket;

    public ProductTileViewModel(
        CatalogProduct product,
        long unitPriceCents,
        string unavailableReason,
        bool hasModifiers,
        string color,
        Func<ProductTileViewModel, Task> add)
    {
        _add = add;
        Product = product;
        UnitPriceCents = unitPriceCents;
        UnavailableReason = unavailableReason;
        HasModifiers = hasModifiers;
        Color = CatalogColors.Normalize(color);
        _showImages = true;
    }

    public CatalogProduct Product { get; }

    public string Name => Product.Name;

    public long UnitPriceCents { get; }

    public string PriceText => Money.FromCents(UnitPriceCents).ToDisplayString();

    /// <summary>
    /// Appears only for an offer tile that is not off and whose catalog price is above the selling
    /// price. For example, PriceCents 500 with UnitPriceCents 400 shows the 500-cent price, while
    /// equal prices give null.
    /// </summary>
    public string OriginalPriceText =>
        !Product.IsOffer || IsOff || Product.PriceCents <= UnitPriceCents
            ? null
            : Money.FromCents(Product.PriceCents).ToDisplayString();

    public bool HasOriginalPrice => OriginalPriceText != null;

    public string UnavailableReason { get; }

    public bool IsSellable => UnavailableReason == null;

    public bool HasModifiers { get; }

    public bool IsCombo => Product.IsCombo && HasModifiers;

    /// <summary>
    /// A null stock passes nulls to StockRules. The ticket quantity is passed in, so the level
    /// accounts for units already added.
    /// </summary>
    public StockLevel StockLevel =>
        StockRules.Level(Stock?.StockQuantity, Stock?.LowStockAlert, QuantityInTicket);

    public bool IsStockOut => IsSellable && StockLevel == StockLevel.Out;

    public bool IsStockLow => IsSellable && StockLevel == StockLevel.Low;

    public long? StockRemaining =>
        Stock is { } stock ? StockRules.Remaining(stock.StockQuantity, QuantityInTicket) : (long?)null;

    public string StockText
    {
        get
        {
            // Shown only while stock is low and a remaining count exists. A sellable tile with no
            // stock record never gets this text.
            if (!IsStockLow || StockRemaining is not long remaining)
                return null;
            return IsStockStale ? $"Quedan {remaining} · sin actualizar" : $"Quedan {remaining}";
        }
    }

    /// <summary>
    /// True when the tile is unavailable or sold out. Badges, hints and the original price are
    /// hidden whenever it is true.
    /// </summary>
    public bool IsOff => !IsSellable || IsStockOut;

    public string StateText => UnavailableReason ?? (IsStockOut ? "Agotado" : null);

    /// <summary>
    /// Priority runs from the unavailable reason or "Agotado", to the low-stock count, then combo,
    /// then options, then offer. The first non-null value wins.
    /// </summary>
    public string HintText =>
        StateText
        ?? StockText
        ?? (IsCombo ? "Menú" : HasModifiers ? "Con opciones" : Product.IsOffer ? "Oferta" : null);

    public bool HintIsOffer => IsSellable && !HasModifiers && Product.IsOffer;

    /// <summary>
    /// Marks the hint for brand styling when the tile is live and either stock is low or the
    /// product is a plain offer without modifiers.
    /// </summary>
    public bool HintIsBrand => !IsOff && (IsStockLow || (!HasModifiers && Product.IsOffer));

    public bool ShowOptionsHint => !IsOff && HasModifiers;

    public bool ShowOfferBadge => !IsOff && Product.IsOffer;

    public bool ShowComboBadge => !IsOff && IsCombo;

    public bool IsKitchen => ProductRules.GoesToKitchen(Product.KdsRouting);

    public string Color { get; }

    public IBrush ColorBrush => Brush.Parse(Color);

    public IBrush SoftBrush => new SolidColorBrush(CatalogColors.Tint(Color, 0.86));

    public IBrush SoftStrongBrush => new SolidColorBrush(CatalogColors.Tint(Color, 0.72));

    public IBrush InitialsBrush => new SolidColorBrush(CatalogColors.InitialsColor(Color));

    /// <summary>
    /// Re-raises the three tint brushes, which build new objects from CatalogColors on every read.
    /// ColorBrush is not raised here.
    /// </summary>
    public void RefreshColors()
    {
        OnPropertyChanged(nameof(SoftBrush));
        OnPropertyChanged(nameof(SoftStrongBrush));
        OnPropertyChanged(nameof(InitialsBrush));
    }

    public string Initials => CatalogColors.Initials(Name, 2);

    public string ImageUrl => Product.ImageUrl;

    public bool HasThumbnail => ShowImages && Thumbnail != null;

    public bool ShowPlaceholder => ShowImages && Thumbnail == null;

    public bool IsTextOnly => !ShowImages;

    public bool IsInTicket => QuantityInTicket > 0;

    /// <summary>
    /// Caps the badge text, so 150 units show as "99+".
    /// </summary>
    public string QuantityInTicketText =>
        QuantityInTicket > 99 ? "99+" : QuantityInTicket.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// IsSellable never changes after construction, so the command's enabled state is fixed for the
    /// tile's lifetime.
    /// </summary>
    [RelayCommand(CanExecute = nameof(IsSellable))]
    private Task AddAsync() => _add(this);
}
