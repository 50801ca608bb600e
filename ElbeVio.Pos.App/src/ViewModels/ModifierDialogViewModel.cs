/*
 * Runs the dialog for adding a product, or editing a sale line, with its modifiers and an optional
 * note. The dialog builds one group view model per catalog modifier group, and each group builds
 * one option view model per available modifier. A tap on an option goes to its group, which
 * applies the group's selection limit and recomputes its own error. The group then calls back into
 * the dialog, which recomputes the total and whether the dialog is valid. Confirm returns the
 * selected options as drafts through Close.
 */
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Sales;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>
/// Adds a product – or edits a line that is already added – with its optional
/// modifiers.
/// </summary>
public sealed partial class ModifierDialogViewModel : DialogViewModel<IReadOnlyList<SaleModifierDraft>>
{
    /// <summary>
    /// Passing any non-null selection puts the dialog in editing mode, even an empty list.
    /// </summary>
    public ModifierDialogViewModel(
        CatalogProduct product,
        long unitPriceCents,
        IReadOnlyList<CatalogModifierGroup> groups,
        IReadOnlyList<SaleModifierDraft>? selected = null,
        string? note = null)
    {
        Product = product;
        UnitPriceCents = unitPriceCents;
        IsEditing = selected is not null;
        Note = note ?? string.Empty;
        // For combos, groups are numbered 1, 2, 3 in catalog order; other products get no step
        // number.
        Groups = groups
            .Select((g, i) => new ModifierGroupViewModel(g, OnChanged, product.IsCombo ? i + 1 : null))
            .ToList();

        if (selected is not null)
        {
            // Drafts without an id are skipped, and ids are matched ordinally against each group's
            // option ids.
            var ids = selected.Select(m => m.ModifierId).Where(id => id is not null).ToHashSet(StringComparer.Ordinal);
            foreach (var group in Groups)
            {
                // Preselect refreshes each group but does not call OnChanged, so the call at the
                // end of the constructor is what shows the preselected total.
                group.Preselect(ids!);
            }
        }

        // Note suggestions appear only when editing; a newly added product gets an empty list.
        NoteSuggestions = IsEditing ? QuickNotes.Select(n => new NoteSuggestionViewModel(n, this)).ToList() : [];

        // This call sets TotalText, Problem and IsValid before any tap, so a required group with
        // nothing chosen blocks Confirm from the start.
        OnChanged();
    }

    public bool IsEditing { get; }

    [ObservableProperty]
    private string note;

    /// <summary>Frases hechas para las notas más habituales.</summary>
    public static readonly IReadOnlyList<string> QuickNotes =
    [
        "Sin sal", "Sin cebolla", "Sin gluten", "Poco hecho",
        "Al punto", "Muy hecho", "Para compartir", "Sin hielo",
    ];

    public IReadOnlyList<NoteSuggestionViewModel> NoteSuggestions { get; }

    [RelayCommand]
    private void ClearNote() => Note = string.Empty;

    public override string Title => Product.IsCombo ? $"Menú · {Product.Name}" : Product.Name;
    public bool IsCombo => Product.IsCombo;
    public string ComboHint => Groups.Count == 1
        ? "Elige el plato del menú. Los suplementos se suman al precio."
        : $"Elige un plato de cada uno de los {Groups.Count} pasos. Los suplementos se suman al precio.";
    public override double PanelWidth => 820;
    public CatalogProduct Product { get; }
    public long UnitPriceCents { get; }
    public IReadOnlyList<ModifierGroupViewModel> Groups { get; }

    [ObservableProperty]
    private string totalText = string.Empty;

    [ObservableProperty]
    private string? problem;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ConfirmCommand))]
    private bool isValid;

    private void OnChanged()
    {
        // This adds the prices of the selected options from all groups to the unit price. For
        // example, 950 plus two supplements at 150 gives 1250 cents.
        var modifiers = Groups.SelectMany(g => g.Options).Where(o => o.IsSelected).Sum(o => o.Modifier.PriceCents);
        TotalText = $"{(IsEditing ? "Guardar" : "Añadir")} · {Money.FromCents(UnitPriceCents + modifiers).ToDisplayString()}";

        // Only the first group error, in group order, is shown. Any error makes IsValid false, and
        // that refreshes whether ConfirmCommand can run.
        Problem = Groups.Select(g => g.Error).FirstOrDefault(e => e is not null);
        IsValid = Problem is null;
    }

    [RelayCommand(CanExecute = nameof(IsValid))]
    private void Confirm()
    {
        // Drafts come out in group order, then in option sort order within each group.
        var modifiers = Groups
            .SelectMany(g => g.Options.Where(o => o.IsSelected))
            .Select(o => new SaleModifierDraft(o.Modifier.Id, o.Modifier.Name, o.Modifier.PriceCents))
            .ToList();

        Close(modifiers);
    }
}

/// <summary>Un grupo de modificadores ("Para beber", "Suplementos"…).</summary>
public sealed partial class ModifierGroupViewModel : ObservableObject
{
    /// <summary>
    /// This is the dialog's OnChanged, called after every toggle.
    /// </summary>
    private readonly Action _changed;

    public ModifierGroupViewModel(CatalogModifierGroup group, Action changed, int? step = null)
    {
        Group = group;
        Step = step;
        _changed = changed;
        // Unavailable modifiers never become options, so a preselected id for one is dropped when
        // the line is saved.
        Options = group.Modifiers.Where(m => m.IsAvailable).OrderBy(m => m.SortOrder)
            .Select(m => new ModifierOptionViewModel(m, Toggle)).ToList();
        // This sets the initial error, so an empty required group reports it at once.
        Refresh();
    }

    public CatalogModifierGroup Group { get; }
    public string Name => Group.Name;

    /// <summary>Número del paso cuando el producto es un menú (1, 2, 3…).</summary>
    public int? Step { get; }

    /// <summary>"2. Postre" en los menús, o el nombre del grupo en el resto.</summary>
    public string DisplayName => Step is null ? Name : $"{Step}. {Name}";
    public IReadOnlyList<ModifierOptionViewModel> Options { get; }
    /// <summary>
    /// A Max of 0 means no upper limit, both in Toggle and in RuleText.
    /// </summary>
    public int Max => ProductRules.Max(Group);
    public bool IsRequired => Group.Required;

    public string RuleText
    {
        get
        {
            var min = ProductRules.RequiredMin(Group);
            var max = ProductRules.Max(Group);
            var prefix = IsRequired ? "Obligatorio" : "Opcional";

            // Cases are tried in order. For example, min 2 with max 0 gives "mínimo 2", and min 0
            // with max 3 gives "hasta 3".
            return (min, max) switch
            {
                (1, 1) => $"{prefix} · elige 1",
                (var m, 0) when m > 0 => $"{prefix} · mínimo {m}",
                (_, 0) => $"{prefix} · los que quieras",
                (0, var m) => $"{prefix} · hasta {m}",
                (var a, var b) when a == b => $"{prefix} · elige {a}",
                (var a, var b) => $"{prefix} · de {a} a {b}",
            };
        }
    }

    [ObservableProperty]
    private string? error;

    [ObservableProperty]
    private bool isSatisfied;

    internal void Preselect(IReadOnlySet<string> ids)
    {
        foreach (var option in Options)
        {
            option.IsSelected = ids.Contains(option.Modifier.Id);
        }

        Refresh();
    }

    /// <summary>
    /// Deselecting is always allowed. When Max is 1, a tap moves the choice like a radio button.
    /// Otherwise a tap past the limit is ignored: with Max 2 and two options chosen, a third tap
    /// changes nothing, but both refreshes still run.
    /// </summary>
    private void Toggle(ModifierOptionViewModel option)
    {
        if (option.IsSelected)
        {
            option.IsSelected = false;
        }
        else if (Max == 1)
        {
            foreach (var o in Options)
            {
                o.IsSelected = o == option;
            }
        }
        else if (Max == 0 || Options.Count(o => o.IsSelected) < Max)
        {
            option.IsSelected = true;
        }

        Refresh();
        _changed();
    }

    private void Refresh()
    {
        var count = Options.Count(o => o.IsSelected);
        Error = ProductRules.SelectionError(Group, count);
        // A group with no error but no choices is not satisfied.
        IsSatisfied = Error is null && count > 0;
    }
}

/// <summary>Una frase hecha que se escribe en la línea al tocarla.</summary>
public sealed partial class NoteSuggestionViewModel : ObservableObject
{
    private readonly ModifierDialogViewModel _owner;

    public NoteSuggestionViewModel(string text, ModifierDialogViewModel owner)
    {
        _owner = owner;
        Text = text;
    }

    public string Text { get; }

    /// <summary>
    /// A blank note is replaced by the phrase. Otherwise the phrase is appended after a comma, so
    /// "Sin sal " followed by "Poco hecho" becomes "Sin sal, Poco hecho".
    /// </summary>
    [RelayCommand]
    private void Pick() => _owner.Note = string.IsNullOrWhiteSpace(_owner.Note)
        ? Text
        : _owner.Note.TrimEnd() + ", " + Text;
}

/// <summary>Una opción tocable; las de precio 0 no muestran precio.</summary>
public sealed partial class ModifierOptionViewModel : ObservableObject
{
    private readonly Action<ModifierOptionViewModel> _toggle;

    public ModifierOptionViewModel(CatalogModifier modifier, Action<ModifierOptionViewModel> toggle)
    {
        _toggle = toggle;
        Modifier = modifier;
    }

    public CatalogModifier Modifier { get; }
    public string Name => Modifier.Name;
    public string? PriceText => Modifier.PriceCents == 0 ? null : "+" + Money.FromCents(Modifier.PriceCents).ToDisplayString();

    [ObservableProperty]
    private bool isSelected;

    public bool HasPrice => Modifier.PriceCents != 0;

    /// <summary>
    /// Toggling goes through the owning group so that its selection limit applies.
    /// </summary>
    [RelayCommand]
    private void Toggle() => _toggle(this);
}
