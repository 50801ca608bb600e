using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Sales;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>Línea del ticket con ± cantidad, ticket de cocina e importe.</summary>
public sealed partial class CartLineViewModel : ObservableObject
{
    private readonly Action<CartLineViewModel> _changed;
    private readonly Action<CartLineViewModel> _remove;
    private readonly Action<CartLineViewModel> _select;

    /// <summary>Identidad estable de la línea — la clave del ticket de cocina: no se la puede dar un texto, porque dos copas lisas son el mismo texto.</summary>
    public string LineId { get; } = PosIds.New();

    public CartLineViewModel(
        string productId,
        string name,
        long unitPriceCents,
        double taxRate,
        IReadOnlyList<SaleModifierDraft> modifiers,
        int quantity,
        Action<CartLineViewModel> changed,
        Action<CartLineViewModel> remove,
        Action<CartLineViewModel> select,
        string? kdsRouting = null)
    {
        ProductId = productId;
        Name = name;
        UnitPriceCents = unitPriceCents;
        TaxRate = taxRate;
        // A null list becomes empty, so HasModifiers, ModifiersText and the sums never meet a
        // null.
        Modifiers = modifiers ?? [];
        Quantity = quantity;
        KdsRouting = kdsRouting;
        _changed = changed;
        _remove = remove;
        _select = select;
    }

    public string ProductId { get; }

    public string Name { get; }

    public long UnitPriceCents { get; }

    public double TaxRate { get; }

    /// <summary>Los complementos elegidos — la receta cambia lo que se paga y lo que se cocina.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasModifiers), nameof(ModifiersText), nameof(DetailText), nameof(HasDetail), nameof(UnitWithModifiersCents), nameof(LineTotalText), nameof(LineAmountText), nameof(UnitText))]
    public partial IReadOnlyList<SaleModifierDraft> Modifiers { get; private set; }

    /// <summary>Si el producto trae líneas para elegir (ModifierGroup en la carta) — la lista de complementos solo, antes de elegirlos, no dice nada a quien no ha abierto el “+”.</summary>
    public bool HasOptionGroups { get; init; }

    /// <summary>Reemplaza las opciones y las notas de la línea — la pantalla de líneas renderizadas puede cambiarlas, no solo aumentarlas.</summary>
    public void ChangeOptions(IReadOnlyList<SaleModifierDraft> modifiers, string? notes)
    {
        // A null list throws here, unlike the constructor, which turns a null list into an empty
        // one.
        ArgumentNullException.ThrowIfNull(modifiers);
        Modifiers = modifiers;
        // A note of only whitespace is stored as null, so HasNotes and DetailText treat it as no
        // note. A real note is trimmed before it is stored.
        Notes = string.IsNullOrWhiteSpace(notes) ? null : notes.Trim();
        _changed(this);
    }

    /// <summary>Adónde va — cocina, barra...; null = no sé. La comanda y el altavoz deciden con esto.</summary>
    public string? KdsRouting { get; }

    /// <summary>Si sale a cocina — el producto lo dice; si no lo sabe, que salga: un plato que no llega a cocina es el incidente, no un exceso.</summary>
    public bool IsKitchen => ProductRules.GoesToKitchen(KdsRouting);

    public bool HasModifiers => Modifiers.Count > 0;

    public string ModifiersText => string.Join(" · ",
        Modifiers.Select(m => m.PriceCents == 0 ? m.Name : $"{m.Name} +{DisplayText.Plain(m.PriceCents)}"));

    /// <summary>Los detalles de la línea, para el interior de la burbuja — los complementos y la nota, separados por « · »: la nota es un dato distinto de los modificadores, no otro modificador.</summary>
    public string DetailText => string.Join(" · ",
        new[] { HasModifiers ? ModifiersText : null, HasNotes ? Notes!.Trim() : null }.Where(t => t is not null));

    public bool HasDetail => HasModifiers || HasNotes;

    /// <summary>Precio de la unidad con complementos.</summary>
    public long UnitWithModifiersCents => UnitPriceCents + Modifiers.Sum(m => m.PriceCents);

    /// <summary>Cantidad de unidades de la línea.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(LineTotalText), nameof(LineAmountText), nameof(QuantityText))]
    public partial int Quantity { get; set; }

    /// <summary>Cantidad en todas sus cifras: el contador del botón lo lee quien cobra.</summary>
    public string QuantityText => Quantity.ToString(System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// La nota de la línea. El «hay significado» (HasNotes, abajo) la sigue por cada cambio de texto.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasNotes), nameof(DetailText), nameof(HasDetail))]
    public partial string? Notes { get; set; }

    public bool HasNotes => !string.IsNullOrWhiteSpace(Notes);

    /// <summary>Línea activa en la hoja de opciones (pantalla «líneas renderizadas»).</summary>
    [ObservableProperty]
    public partial bool IsSelected { get; set; }

    /// <summary>Pase en que sale (null = sin pase asignado).</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasCourse), nameof(CourseText), nameof(CourseButtonText))]
    public partial int? Course { get; set; }

    public bool HasCourse => Course is not null;

    /// <summary>
    /// Without a course this is empty, whereas CourseButtonText still shows the bare label.
    /// </summary>
    public string CourseText => Course is { } c ? ElbeVio.Pos.Core.Contract.Courses.Short(c) : string.Empty;

    /// <summary>El importe de la línea entera: precio por unidad con complementos por la cantidad.</summary>
    public string LineTotalText => Money.FromCents(UnitWithModifiersCents * Quantity).ToDisplayString();

    /// <summary>
    /// Like LineTotalText this is unit price with extras times quantity. With 250 cents, one extra
    /// at 50 and quantity 3, that gives 900 cents.
    /// </summary>
    public string LineAmountText => DisplayText.Plain(UnitWithModifiersCents * Quantity);

    /// <summary>El precio *por unidad* con complementos, no por línea.</summary>
    public string UnitText => Money.FromCents(UnitWithModifiersCents).ToDisplayString();
    public string CourseButtonText => Course is { } c ? $"Pase {ElbeVio.Pos.Core.Contract.Courses.Short(c)}" : "Pase";

    /// <summary>
    /// Modifiers compare by ModifierId in order, with ordinal comparison, so the same extras chosen
    /// in a different order count as a different line. Names and prices of the extras are not
    /// compared, only the product's unit price.
    /// </summary>
    public bool IsSameAs(string productId, long unitPriceCents, IReadOnlyList<SaleModifierDraft> modifiers) =>
        // Una línea con notas no se acumula: «Sin sal, lado ensalada» son *estas* dos copas, no
        // cualesquiera del mismo producto.
        !HasNotes && Course is null &&   // la misma copa en dos pases no son la misma copa — sale dos veces
        string.Equals(ProductId, productId, StringComparison.Ordinal) &&
        UnitPriceCents == unitPriceCents &&
        Modifiers.Select(m => m.ModifierId).SequenceEqual(modifiers.Select(m => m.ModifierId), StringComparer.Ordinal);

    /// <summary>± unidades desde el botón contador — al bajar de 1, la línea se quita.</summary>
    [RelayCommand]
    private void Increment()
    {
        // The cap of 10000 matches the upper bound in AddQuantity. At the cap the press does
        // nothing and _changed is not called.
        if (Quantity < 10000) { Quantity++; _changed(this); }
    }

    [RelayCommand]
    private void Decrement()
    {
        // At quantity 1 the minus button removes the line instead of leaving it at zero, so a line
        // never shows a quantity below 1. Only a real step down calls _changed; removal goes
        // through _remove alone.
        if (Quantity > 1) { Quantity--; _changed(this); }
        else _remove(this);
    }

    [RelayCommand]
    private void Remove() => _remove(this);

    [RelayCommand]
    private void Select() => _select(this);

    /// <summary>Suma (o resta) unidades a la línea, sin bajar de 1 ni pasar del máximo.</summary>
    public void AddQuantity(int units)
    {
        // Math.Clamp keeps the result between 1 and 10000, so a negative units value lowers the
        // quantity but never removes the line. With Quantity 3 and units -5 the result is 1. With
        // Quantity 9998 and units 5 it is 10000. _changed is called even when clamping leaves the
        // quantity unchanged.
        Quantity = Math.Clamp(Quantity + units, 1, 10000);
        _changed(this);
    }

    /// <summary>
    /// This draft carries LineId, which ToParked and ToAccountLine do not. It also carries no
    /// course and no KdsRouting.
    /// </summary>
    public SaleLineDraft ToDraft() =>
        new()
        {
            LineId = LineId,
            ProductId = ProductId, Name = Name, Quantity = Quantity,
            UnitPriceCents = UnitPriceCents, Modifiers = Modifiers, TaxRate = TaxRate,
            Notes = HasNotes ? Notes!.Trim() : null   // «Sin sal, lado ensalada» pagado no se olvida — entra sellada en el ticket
        };

    /// <summary>
    /// Modifiers are copied into new ParkedTicketModifier records, so the parked ticket keeps id,
    /// name and price for each extra.
    /// </summary>
    public ParkedTicketLine ToParked() =>
        new()
        {
            ProductId = ProductId, Name = Name, UnitPriceCents = UnitPriceCents,
            TaxRate = TaxRate, Quantity = Quantity,
            Notes = HasNotes ? Notes!.Trim() : null,   // la nota del ticket aparcado no se pierde — quien abre la mesa debe verla
            KdsRouting = KdsRouting,
            Course = Course,
            Modifiers = [.. Modifiers.Select(m => new ParkedTicketModifier(m.ModifierId, m.Name, m.PriceCents))]
        };

    /// <summary>
    /// Only modifiers that have an id are sent; any without one are dropped from the account line,
    /// while their price still counts in LineAmountText. A null ProductId throws here instead of
    /// producing an account line without a product.
    /// </summary>
    public AccountLineInput ToAccountLine() =>
        new()
        {
            ProductId = ProductId ?? throw new InvalidOperationException("Un artículo libre no puede ir a una cuenta de mesa."),
            Quantity = Quantity,
            // Por id, igual que viaja la venta directa.
            Modifiers = [.. Modifiers
                .Where(m => m.ModifierId is not null)
                .Select(m => new AccountLineModifierInput { ModifierId = m.ModifierId! })],
            Notes = HasNotes ? Notes!.Trim() : null,
            // El pase viaja con la cuenta.
            Course = Course
        };
}
