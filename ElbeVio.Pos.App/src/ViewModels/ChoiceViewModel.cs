using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>One selectable item of a segmented choice bar, reporting back to its owner.</summary>
public sealed partial class ChoiceViewModel : ObservableObject
{
    /// <summary>
    /// The owner decides which choice becomes selected; this item never sets its own IsSelected, so
    /// single selection is kept by the owner.
    /// </summary>
    private readonly Action<ChoiceViewModel> _select;

    public ChoiceViewModel(string label, string value, Action<ChoiceViewModel> select)
    {
        _select = select;
        Label = label;
        Value = value;
    }

    public string Label { get; }
    public string Value { get; }

    [ObservableProperty] private bool isSelected;

    [RelayCommand]
    private void Select() => _select(this);
}
