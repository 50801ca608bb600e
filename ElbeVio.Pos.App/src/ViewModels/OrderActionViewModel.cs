/*
 * Wraps one order action for a bound button: the action key, its label and style flags, and a
 * command that hands the key to the callback.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ElbeVio.Pos.App.ViewModels;

public sealed partial class OrderActionViewModel(string action, string label, bool isPrimary, bool isDanger, Func<string, Task> run) : ObservableObject
{
    public string Action { get; } = action;
    public string Label { get; } = label;
    public bool IsPrimary { get; } = isPrimary;
    public bool IsDanger { get; } = isDanger;
    public bool IsSecondary => !IsPrimary && !IsDanger;

    /// <summary>
    /// Secondary styling applies when neither flag is set.
    /// </summary>
    [RelayCommand]
    private Task RunAsync() => run(Action);
}
