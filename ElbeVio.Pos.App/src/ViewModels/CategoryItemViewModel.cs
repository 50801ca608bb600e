using System.Globalization;
using System.Runtime.CompilerServices;
using Avalonia.Media;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.Core.Contract;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ElbeVio.Pos.App.ViewModels;

public static class CatalogColors
{
    /// <summary>Color por defecto cuando la categoría no trae uno (#RRGGBB inválido).</summary>
    public const string Neutral = "#8A8D93";

    private static readonly Color DarkSurface = Color.FromRgb(36, 43, 59);

    public static bool IsDark { get; set; }

    /// <summary>
    /// Any value that IsHexColor rejects, including null, becomes Neutral. Callers can therefore
    /// always pass the result to Color.Parse.
    /// </summary>
    public static string Normalize(string? hex) => (UserTileViewModel.IsHexColor(hex) ? hex! : Neutral);

    /// <summary>Color de categoría mezclado con blanco: mismo tono en todas las tarjetas.
    /// En modo oscuro se oscurece hacia la superficie de la tarjeta #242B3B.</summary>
    public static Color Tint(string? hex, double amount)
    {
        var c = Color.Parse(Normalize(hex));
        // Dark mode mixes 0.12 less toward the surface, so the category hue shows through more.
        // The clamp keeps the mix factor in 0–1, so an amount such as 0.05 in dark mode gives the
        // unmixed category colour.
        var a = Math.Clamp(IsDark ? amount - 0.12 : amount, 0d, 1d);
        // Worked example: v=200, to=255 and a=0.84 give 200 + 55 × 0.84 = 246.2, which rounds to
        // 246.
        byte Mix(byte v, byte to) => (byte)Math.Round(v + ((to - v) * a));
        var towards = IsDark ? DarkSurface : Colors.White;
        return Color.FromRgb(Mix(c.R, towards.R), Mix(c.G, towards.G), Mix(c.B, towards.B));
    }

    /// <summary>Color de las iniciales: en claro es el propio tono de la categoría; en
    /// oscuro se aclara hacia blanco para mantener contraste.</summary>
    public static Color InitialsColor(string? hex)
    {
        // Each channel moves 55% of the way to 255. For example, a channel of 100 becomes 100 +
        // 155 × 0.55 = 185.25, which rounds to 185.
        byte Up(byte v) => (byte)Math.Round(v + ((255 - v) * 0.55));
        var c = Color.Parse(Normalize(hex));
        return IsDark ? Color.FromRgb(Up(c.R), Up(c.G), Up(c.B)) : c;
    }

    /// <summary>Fondo de tarjeta de la rejilla táctil: el color de la categoría, oscurecido
    /// hacia marino si hace falta para que el texto (blanco) se lea siempre encima.</summary>
    public static Color TileBackground(string? hex)
    {
        byte Mix(byte v, byte to) => (byte)Math.Round(v + ((to - v) * 0.15));
        // Garantiza contraste del texto blanco: si el color es demasiado claro lo oscurece
        // hacia marino hasta que haya ≥4.5:1 (WCAG). Evita el "Tacos" blanco sobre naranja.
        var c = Color.Parse(Normalize(hex));
        var dark = Color.FromRgb(27, 33, 48);
        // Each pass moves the colour 15% toward navy and stops once white text reaches 4.5:1. The
        // cap of 12 passes keeps the loop bounded, so a very light input can still come back below
        // 4.5:1.
        for (var i = 0; i < 12 && ContrastWithWhite(c) < 4.5; i++)
            c = Color.FromRgb(Mix(c.R, dark.R), Mix(c.G, dark.G), Mix(c.B, dark.B));
        return c;
    }

    /// <summary>Contraste con blanco (WCAG) de un color de fondo; ≥4.5 = legible.</summary>
    public static double ContrastWithWhite(Color c)
    {
        static double Channel(byte v)
        {
            var s = v / 255.0;
            // This is the sRGB linearisation. Values at or below the threshold use the linear
            // segment, and the rest use the 2.4 power curve.
            return s <= 0.03928 ? s / 12.92 : Math.Pow((s + 0.055) / 1.055, 2.4);
        }
        var lum = (0.2126 * Channel(c.R)) + (0.7152 * Channel(c.G)) + (0.0722 * Channel(c.B));
        // This is (1.0 + 0.05) / (lum + 0.05), the ratio against white. Black gives 21, white
        // gives 1, and any input falls in that range.
        return 1.05 / (lum + 0.05);
    }

    /// <summary>Iniciales de un nombre: 1ª letra de cada palabra con nexos cortos en
    /// minúscula («de/la/el/y…») y puntuación fuera (hasta <paramref name="max"/>; '·' si no queda nada).</summary>
    public static string Initials(string? name, int max = 2)
    {
        // A word starting with punctuation is dropped. A lowercase word of two letters or fewer is
        // treated as a connector and skipped. Uppercase and digit-led short words are kept.
        var words = (name ?? string.Empty).Split(new[] { ' ', '-', '/', '(', ')', ',', '.' }, StringSplitOptions.RemoveEmptyEntries)
            .Where(w => char.IsLetterOrDigit(w[0]) && (w.Length > 2 || char.IsUpper(w[0]) || char.IsDigit(w[0]))) // omite nexos (de, y, la…)
            .Take(Math.Max(1, max))
            .Select(w => char.ToUpper(w[0], CultureInfo.GetCultureInfo("es-ES")).ToString())
            .ToList();
        // When the name is null, empty or has no kept words, the result is "·" and never an empty
        // string.
        return words.Count == 0 ? "·" : string.Concat(words);
    }
}

/// <summary>Filtro de categoría (decisión 2026-08-09). Con imágenes (usuario ⋮, fijo)
/// muestra cuadrícula de miniaturas; sin ellas, barra horizontal coloreada. Id == "" es
/// el filtro "Todo".</summary>
public sealed partial class CategoryItemViewModel : ObservableObject
{
    private readonly Action<CategoryItemViewModel> select;
    public const string AllId = "";
    public const string OffersId = "__offers";
    public const string TopSellersId = "__top";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasThumbnail), nameof(ShowInitial), nameof(ShowTileImage), nameof(ShowTileColor))]
    private Avalonia.Media.Imaging.Bitmap? thumbnail;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasThumbnail), nameof(ShowInitial), nameof(ShowTileImage), nameof(ShowTileColor))]
    private bool showImages = true;

    [ObservableProperty] private bool isSelected;
    [ObservableProperty][NotifyPropertyChangedFor(nameof(ProductCountText))] private int productCount;

    [ObservableProperty][NotifyPropertyChangedFor(nameof(IsInTicket), nameof(QuantityInTicketText))] private int quantityInTicket;

    public CategoryItemViewModel(CatalogCategory category, Action<CategoryItemViewModel> select)
    {
        this.select = select;
        Category = category;
        ShowImages = true;
    }

    public CatalogCategory Category { get; }
    public string Id => Category.Id;
    public string Name => Category.Name;
    public bool IsAll => Id.Length == 0;
    public bool IsOffers => Id == OffersId;
    public bool IsTopSellers => Id == TopSellersId;
    public bool IsVirtual => IsAll || IsOffers || IsTopSellers;
    public string Color => CatalogColors.Normalize(Category.Color);
    public Avalonia.Media.IBrush ColorBrush => Avalonia.Media.Brush.Parse(Color);
    public Avalonia.Media.IBrush SoftBrush => new Avalonia.Media.SolidColorBrush(CatalogColors.Tint(Color, 0.84)); // sin opacidad ⇒ mismo tono en todas
    /// <summary>
    /// SoftBrush depends on the static IsDark flag, which raises no notification. After IsDark
    /// changes, call this so the binding re-reads SoftBrush.
    /// </summary>
    public void RefreshColors() => OnPropertyChanged(nameof(SoftBrush));
    public string Initial => CatalogColors.Initials(Name, 1);
    public string? ImageUrl => Category.ImageUrl;
    public bool HasThumbnail => ShowImages && Thumbnail is not null;
    /// <summary>
    /// Virtual filters never show the initial, even when they have no thumbnail.
    /// </summary>
    public bool ShowInitial => !IsVirtual && !HasThumbnail; // «Todo», «Ofertas» y «Más vendidos» salen de iconos fijos

    public string ProductCountText => DisplayText.Count(ProductCount, "producto", "productos");

    public bool IsInTicket => QuantityInTicket > 0;

    /// <summary>
    /// Counts above 99 are shown as "99+" so the badge keeps a fixed width.
    /// </summary>
    public string QuantityInTicketText => QuantityInTicket <= 99 ? QuantityInTicket.ToString(System.Globalization.CultureInfo.InvariantCulture) : "99+";

    // Modo "Tarjetas": la imagen es el fondo de la tarjeta; sin imagen, el fondo es el
    // color de la categoría con contraste suficiente para el texto blanco.
    public Avalonia.Media.IBrush TileBrush => new Avalonia.Media.SolidColorBrush(CatalogColors.TileBackground(Color));
    /// <summary>
    /// ShowTileImage and ShowTileColor are mutually exclusive for real categories. Both are false
    /// for virtual filters.
    /// </summary>
    public bool ShowTileImage => !IsVirtual && HasThumbnail;
    public bool ShowTileColor => !IsVirtual && !HasThumbnail;

    [RelayCommand]
    private void Select() => select(this);

    /// <summary>
    /// Each factory builds a fresh CatalogCategory whose Id matches its constant. This is what
    /// IsAll, IsOffers and IsTopSellers check.
    /// </summary>
    public static CategoryItemViewModel All(Action<CategoryItemViewModel> select) => new(new CatalogCategory { Id = AllId, Name = "Todo", IsVisible = true }, select);
    public static CategoryItemViewModel Offers(Action<CategoryItemViewModel> select) => new(new CatalogCategory { Id = OffersId, Name = "Ofertas", IsVisible = true }, select);
    public static CategoryItemViewModel TopSellers(Action<CategoryItemViewModel> select) => new(new CatalogCategory { Id = TopSellersId, Name = "Más vendidos", IsVisible = true }, select);
}
