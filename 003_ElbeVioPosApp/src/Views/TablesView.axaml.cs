using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using ElbeVio.Pos.App.Controls;

namespace ElbeVio.Pos.App.Views;

public partial class TablesView : UserControl
{
    /// <summary>
    /// Resolves the path against the DataContext of the nearest UserControl ancestor, so a template
    /// built inside an item can still reach view-model properties while its own DataContext is the
    /// item.
    /// </summary>
    private static Binding ViewModelBinding(string path) => new($"DataContext.{path}")
    {
        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
    };

    private static Control BuildFloorPlanPanel()
    {
        var panel = new FloorPlanPanel();
        // Room size comes from the view model, not the item, hence the ancestor binding.
        panel.Bind(FloorPlanPanel.RoomWidthProperty, ViewModelBinding("RoomWidth"));
        panel.Bind(FloorPlanPanel.RoomHeightProperty, ViewModelBinding("RoomHeight"));
        return panel;
    }

    private static Control BuildFitGrid()
    {
        var grid = new FitGrid();
        grid.Bind(FitGrid.PagerProperty, new Binding("Pager"));
        // A transparent background makes empty cells hit-testable; a null background lets pointer
        // input pass through.
        grid.Background = Brushes.Transparent;
        return grid;
    }

    private static Control BuildCardStack()
    {
        return new StackPanel { Spacing = 10 };
    }

    private static Control BuildCardRow()
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            ColumnSpacing = 8,
        };

        var title = new TextBlock
        {
            FontSize = 14,
            TextWrapping = TextWrapping.Wrap,
        };
        title.Bind(TextBlock.TextProperty, new Binding("Title"));
        grid.Children.Add(title);

        var note = new TextBlock();
        Grid.SetColumn(note, 1);
        note.Classes.Add("muted");
        // Adds "brand" on top of "muted" while IsBrand is true, so brand styles must be able to
        // override muted ones.
        note.BindClass("brand", new Binding("IsBrand"), null);
        note.FontSize = 14;
        note.Bind(TextBlock.TextProperty, new Binding("Subtitle"));
        grid.Children.Add(note);

        return grid;
    }
}
