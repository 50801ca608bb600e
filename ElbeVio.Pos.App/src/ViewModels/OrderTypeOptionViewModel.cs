using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>
/// One wrapper per <see cref="SaleOrderType"/> value exposed in the order-type
/// dialog. Each option holds the display label, an
/// <see cref="IsSelected"/> flag, and an
/// <see cref="ApplyCommand"/> that invokes the supplied callback with its own
/// type.
/// </summary>
public sealed partial class OrderTypeOptionViewModel : ObservableObject
{
    private readonly System.Action<SaleOrderType> _apply;

    public OrderTypeOptionViewModel(SaleOrderType type, string label, System.Action<SaleOrderType> apply)
    {
        _apply = apply;
        Type = type;
        Label = label;
    }

    public SaleOrderType Type { get; }
    public string Label { get; }

    /// <summary>
    /// Generates IsSelected with change notification, so the view updates when the dialog marks a
    /// different option selected.
    /// </summary>
    [ObservableProperty]
    private bool _isSelected;

    /// <summary>
    /// The toolkit generates a public ApplyCommand from this method; the option passes its own Type
    /// so one shared callback can serve every option.
    /// </summary>
    [RelayCommand]
    private void Apply() => _apply(Type);
}
