/*
 * Builds the tables screen's controls in code instead of markup: a floor plan panel, a
 * pager-driven fit grid, table tiles, room tabs and two-column card rows. Each control reads its
 * values through bindings, so the item view models drive all text, colours and commands. Tile and
 * tab builders serve as item templates, so their bindings resolve against the item (a table or a
 * room). The floor plan instead reaches up to the enclosing view's model through ViewModelBinding.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using ElbeVio.Pos.App.Controls;
using ElbeVio.Pos.App.ViewModels;

namespace ElbeVio.Pos.App.Views;

public partial class TablesView : UserControl
{
    /// <summary>
    /// Prefixes the path with "DataContext." and resolves it from the nearest UserControl ancestor.
    /// "RoomWidth" therefore becomes "DataContext.RoomWidth" read from that control, even where the
    /// local DataContext is a single item.
    /// </summary>
    private static Binding ViewModelBinding(string path) => new($"DataContext.{path}")
    {
        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
    };

    private static Control BuildFloorPlanPanel()
    {
        var panel = new FloorPlanPanel();
        // The room size comes from the view's model, not from the panel's own DataContext.
        panel.Bind(FloorPlanPanel.RoomWidthProperty, ViewModelBinding("RoomWidth"));
        panel.Bind(FloorPlanPanel.RoomHeightProperty, ViewModelBinding("RoomHeight"));
        return panel;
    }

    private static Control BuildFitGrid()
    {
        var grid = new FitGrid();
        // Unlike the floor plan, the pager binds against the grid's own inherited DataContext.
        grid.Bind(FitGrid.PagerProperty, new Binding("TablePager"));
        // In Avalonia, a null background is not hit-testable, so the transparent brush lets empty
        // parts of the grid take pointer input.
        grid.Background = Brushes.Transparent;
        return grid;
    }

    /// <summary>
    /// One table: a ring that marks the selection around a button coloured by the table's state,
    /// with its name, the amount due and a short status, shrunk to fit small tables.
    /// </summary>
    private static Control CreateTableTile()
    {
        var ring = new Border { Classes = { "tableRing" } };
        ring.BindClass("selected", new Binding("IsSelected"), null!);
        // Ring and button bind the same Corner, so the selection ring follows the button's shape.
        ring.Bind(Border.CornerRadiusProperty, new Binding("Corner"));

        var button = new Button { Classes = { "table" } };
        // The three state classes toggle independently and can be set together, so the styles
        // decide which one wins.
        button.BindClass("occupied", new Binding("IsOccupied"), null!);
        button.BindClass("bill", new Binding("IsBillRequested"), null!);
        button.BindClass("pending", new Binding("IsPendingSend"), null!);
        button.Bind(TemplatedControl.CornerRadiusProperty, new Binding("Corner"));
        button.Bind(Button.CommandProperty, new Binding("SelectCommand"));
        ring.Child = button;

        var stack = new StackPanel { Spacing = 2, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(6, 0) };
        // DownOnly shrinks the text to fit a small tile but never enlarges it past its natural
        // size.
        button.Content = new Viewbox { StretchDirection = StretchDirection.DownOnly, Child = stack };

        var title = new TextBlock { FontWeight = FontWeight.Bold, HorizontalAlignment = HorizontalAlignment.Center };
        // Reading the size as a resource observable makes it follow later changes to the resource.
        title.Bind(TextBlock.FontSizeProperty, title.GetResourceObservable("FontSizeLead"));
        title.Bind(TextBlock.TextProperty, new Binding("Title"));
        stack.Children.Add(title);

        var amount = new TextBlock { FontWeight = FontWeight.SemiBold, HorizontalAlignment = HorizontalAlignment.Center };
        amount.Bind(TextBlock.FontSizeProperty, amount.GetResourceObservable("FontSizeSmall"));
        amount.Bind(TextBlock.TextProperty, new Binding("AmountText"));
        // When HasAmount is false, the hidden amount takes no space, so the status line moves up
        // under the title.
        amount.Bind(Visual.IsVisibleProperty, new Binding("HasAmount"));
        stack.Children.Add(amount);

        var status = new TextBlock { Opacity = 0.85, HorizontalAlignment = HorizontalAlignment.Center };
        status.Bind(TextBlock.FontSizeProperty, status.GetResourceObservable("FontSizeCaption"));
        status.Bind(TextBlock.TextProperty, new Binding("MetaText"));
        stack.Children.Add(status);
        return ring;
    }

    /// <summary>The table tile as an item template; the table picker shows its tables with it too.</summary>
    public static IDataTemplate TableTileTemplate { get; } = new FuncDataTemplate<TableTileViewModel>((_, _) => CreateTableTile());

    /// <summary>
    /// Lays the room tabs out in a single horizontal row.
    /// </summary>
    private static Panel? CreateRoomTabsPanel() => new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };

    private static Control CreateRoomTab()
    {
        var button = new Button { Classes = { "segment", "compact" } };
        button.BindClass("selected", new Binding("IsSelected"), null!);
        button.Bind(ContentControl.ContentProperty, new Binding("Text"));
        button.Bind(Button.CommandProperty, new Binding("SelectCommand"));
        return button;
    }

    /// <summary>The room tabs' panel and tab as templates; the table picker shows its rooms with them too.</summary>
    public static ITemplate<Panel?> RoomTabsPanelTemplate { get; } = new FuncTemplate<Panel?>(CreateRoomTabsPanel);

    /// <summary>
    /// Each template call builds a fresh control and ignores the item passed in. The data reaches
    /// the control only through the inherited DataContext that the bindings read.
    /// </summary>
    public static IDataTemplate RoomTabTemplate { get; } = new FuncDataTemplate<TableRoomViewModel>((_, _) => CreateRoomTab());

    private static Control BuildCardStack()
    {
        // Stacks cards with a 10-pixel gap and holds no bindings of its own.
        return new StackPanel { Spacing = 10 };
    }

    private static Control BuildCardRow()
    {
        // The label takes the remaining width and wraps, while the status column sizes to its
        // text.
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
        title.Bind(TextBlock.TextProperty, new Binding("Label"));
        grid.Children.Add(title);

        var note = new TextBlock();
        // Puts the status in the Auto column, so a long label wraps instead of pushing the status
        // aside.
        Grid.SetColumn(note, 1);
        note.Classes.Add("muted");
        // Adds "brand" on top of "muted" while IsHighlighted is true, so brand styles must be able to
        // override muted ones.
        note.BindClass("brand", new Binding("IsHighlighted"), null!);
        note.FontSize = 14;
        note.Bind(TextBlock.TextProperty, new Binding("Status"));
        grid.Children.Add(note);

        return grid;
    }
}
