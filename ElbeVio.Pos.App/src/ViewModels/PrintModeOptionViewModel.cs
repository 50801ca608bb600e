using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ElbeVio.Pos.Printing;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>
/// One selectable way of putting a ticket on paper, as rendered in the settings screen.
/// <see cref="IsAvailable"/> starts out true.
/// </summary>
public sealed partial class PrintModeOptionViewModel : ObservableObject
{
    /// <summary>
    /// Selection is delegated to the owner, which keeps IsSelected exclusive across options; this
    /// item never changes its own flags.
    /// </summary>
    private readonly Action<PrintModeOptionViewModel> _select;

    public PrintModeOptionViewModel(PrintMode mode, string title, string description,
        Action<PrintModeOptionViewModel> select)
    {
        _select = select;
        Mode = mode;
        Title = title;
        Description = description;
        // Options start available; the owner clears this when a mode cannot be used, and
        // IsSelected is likewise left to the owner.
        IsAvailable = true;
    }

    public PrintMode Mode { get; }
    public string Title { get; }
    public string Description { get; }

    [ObservableProperty] private bool isSelected;
    [ObservableProperty] private bool isAvailable;

    [RelayCommand]
    private void Select() => _select(this);
}
