/*
 * Builds a FitGrid whose pager follows the orders board's panel pager and whose background is
 * transparent.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using ElbeVio.Pos.App.ViewModels;
using CommunityToolkit.Mvvm.Messaging;
using ElbeVio.Pos.App.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Threading;
using Avalonia.Data;
using Avalonia.Media;

namespace ElbeVio.Pos.App.Views;

public partial class SaleView : UserControl
{
    private static FitGrid CreatePagedGrid()
    {
        var grid = new FitGrid();
        // The binding and background are set between BeginInit and EndInit, so they are applied as
        // one initialization batch.
        grid.BeginInit();

        // FallbackValue null leaves the grid without a pager while no orders board is attached.
        grid.Bind(FitGrid.PagerProperty, new Binding("OrdersBoard.PanelPager")
        {
            FallbackValue = null
        });
        // Template priority lets a local value set later still replace this background.
        grid.SetValue(Panel.BackgroundProperty, Brushes.Transparent, BindingPriority.Template);

        grid.EndInit();
        return grid;
    }
}
