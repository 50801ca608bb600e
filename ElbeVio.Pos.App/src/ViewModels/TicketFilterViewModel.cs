/*
 * Backs one ticket-list filter chip by holding a fixed filter and label, showing an observable
 * count and selection state, and passing the filter to the owner's callback when applied.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ElbeVio.Pos.App.ViewModels;

public sealed partial class TicketFilterViewModel: ObservableObject
{
    private Action<TicketStatusFilter> _apply;

    public TicketFilterViewModel(TicketStatusFilter filter, string label, Action<TicketStatusFilter> apply)
    {
        _apply = apply;
        Filter = filter;
        Label = label;
    }

    public TicketStatusFilter Filter { get; }
    public string Label { get; }

    /// <summary>
    /// Changing Count also raises a change notice for Text, so a count of 12 shows as the label
    /// followed by " · 12".
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Text))]
    private int _count;

    public string Text => $"{Label} · {Count.ToString(System.Globalization.CultureInfo.InvariantCulture)}";

    [ObservableProperty]
    private bool _isSelected;
    /// <summary>
    /// Only passes Filter to the callback and leaves IsSelected unchanged.
    /// </summary>
    [RelayCommand]
    private void Apply() => _apply(Filter);
}

/// <summary>Filtro de la lista de tickets de este TPV.</summary>
public enum TicketStatusFilter
{
    All,
    Charged,
    Refunded,
    PendingSync,
    Rejected,
}
