using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>
/// Chip de filtro por estado o por canal, con la cuenta mostrada al lado.
/// </summary>
public sealed partial class VenueFilterViewModel: ObservableObject
{
    private readonly Action<VenueFilterViewModel> _apply;

    /// <summary>
    /// Status chip: IsChannel stays false and Channel keeps its default value.
    /// </summary>
    public VenueFilterViewModel(VenueStatusFilter status, string label, Action<VenueFilterViewModel> apply)
    {
        Status = status;
        Label = label;
        _apply = apply;
    }

    /// <summary>
    /// Channel chip: Status keeps its default value, so IsChannel tells the two kinds apart.
    /// </summary>
    public VenueFilterViewModel(VenueChannelFilter channel, string label, Action<VenueFilterViewModel> apply)
    {
        Channel = channel;
        IsChannel = true;
        Label = label;
        _apply = apply;
    }

    public VenueStatusFilter Status { get; }
    public VenueChannelFilter Channel { get; }
    public bool IsChannel { get; }
    public string Label { get; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(Text))]
    private int _count;

    public string Text => $"{Label} · {Count.ToString(System.Globalization.CultureInfo.InvariantCulture)}";

    [ObservableProperty]
    private bool _isSelected;

    /// <summary>
    /// Passes the whole chip so one handler can serve both status and channel chips.
    /// </summary>
    [RelayCommand]
    private void Apply() => _apply(this);
}

/// <summary>Filtro por estado del historial del restaurante.</summary>
public enum VenueStatusFilter
{
    All,
    Paid,
    Unpaid,
    Cancelled,
    Invoiced,
}

/// <summary>Filtro por canal del historial del restaurante.</summary>
public enum VenueChannelFilter
{
    All,
    Tpv,
    Comandero,
    Online,
    Delivery,
    WhatsApp,
}
