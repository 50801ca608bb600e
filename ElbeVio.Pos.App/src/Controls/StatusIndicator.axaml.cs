using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using ElbeVio.Pos.App.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace ElbeVio.Pos.App.Controls;

public partial class StatusIndicator : UserControl
{
    public StatusIndicator()
    {
        InitializeComponent();
        // Null when the container is unbuilt or lacks the view model; bindings then show their
        // fallback values instead of throwing.
        DataContext = App.Services?.GetService<StatusBarViewModel>();

        // The update badge binds to the shared UpdatesViewModel; grab that
        // instance from the container.
        var updates = App.Services?.GetService<UpdatesViewModel>();
        UpdateBadge.DataContext = updates;
        // Hides the badge outright so it stays hidden whatever the update bindings resolve to.
        if (updates is null) UpdateBadge.IsVisible = false;
    }
}
