/*
 * Builds the payment screen's item visuals in code rather than markup. Each static template
 * creates a fresh control tree for each item and binds it by property name to whatever item it
 * gets, so no template checks the item's type. The constructor must call InitializeComponent
 * first, because the named lists it then configures come from the loaded markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace ElbeVio.Pos.App.Views;

/// <summary>
/// Payment screen — order lines, totals and payment method choice tiles.
/// </summary>
public partial class PaymentView : UserControl
{
    /// <summary>
    /// Each row is a grid with three columns: a fixed 28-wide quantity column, a name-and-notes
    /// column that takes the remaining width, and an Auto total column sized to its text.
    /// </summary>
    internal static readonly FuncDataTemplate<object> OrderLineTemplate = new((_, _) =>
    {
        var border = new Border
        {
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(0, 9, 0, 9),
        };
        // The divider colour comes from a resource observable, so it follows the DividerBrush
        // resource resolved from the border's place in the tree and updates if that resource
        // changes.
        border.Bind(Border.BorderBrushProperty, border.GetResourceObservable("DividerBrush"));

        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("28,*,Auto") };

        var quantity = new TextBlock { Classes = { "amount" } };
        quantity.Bind(TextBlock.TextProperty, new Binding("Quantity"));
        grid.Children.Add(quantity);

        var details = new StackPanel();
        Grid.SetColumn(details, 1);

        var name = new TextBlock { TextWrapping = TextWrapping.Wrap };
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        details.Children.Add(name);

        var notes = new TextBlock { Classes = { "muted", "small" }, TextWrapping = TextWrapping.Wrap };
        notes.Bind(TextBlock.TextProperty, new Binding("Detail"));
        // The notes line is hidden when HasDetail is false, so a line without notes takes no extra
        // height.
        notes.Bind(Visual.IsVisibleProperty, new Binding("HasDetail"));
        details.Children.Add(notes);

        grid.Children.Add(details);

        var total = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            Margin = new Thickness(8, 0, 0, 0),
        };
        Grid.SetColumn(total, 2);
        total.Bind(TextBlock.TextProperty, new Binding("Amount"));
        grid.Children.Add(total);

        border.Child = grid;
        return border;
    });

    /// <summary>
    /// Label and value pair for the totals area; the Auto column keeps the value at the right edge
    /// while the label takes the rest.
    /// </summary>
    internal static readonly FuncDataTemplate<object> SummaryRowTemplate = new((_, _) =>
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(0, 3, 0, 3),
        };

        var label = new TextBlock { Classes = { "muted" }, FontSize = 14 };
        label.Bind(TextBlock.TextProperty, new Binding("Label"));
        grid.Children.Add(label);

        var value = new TextBlock { Classes = { "muted" }, FontSize = 14 };
        Grid.SetColumn(value, 1);
        value.Bind(TextBlock.TextProperty, new Binding("Value"));
        grid.Children.Add(value);

        return grid;
    });

    /// <summary>
    /// A single-row UniformGrid gives every method tile the same width, with 10 units between
    /// tiles.
    /// </summary>
    internal static readonly FuncTemplate<Panel?> MethodTilesPanel =
        new(() => new UniformGrid { Rows = 1, ColumnSpacing = 10 });

    internal static readonly FuncDataTemplate<object> MethodTileTemplate = new((_, _) =>
    {
        var button = new Button
        {
            Classes = { "stretch" },
            MinHeight = 56,
        };
        // The accent and picked style classes switch on and off with the item's IsPrimary and
        // IsSelected values, so the tile's look follows the selection.
        button.BindClass("accent", new Binding("IsPrimary"), null!);
        button.BindClass("picked", new Binding("IsSelected"), null!);
        button.Bind(TemplatedControl.CornerRadiusProperty, button.GetResourceObservable("RadiusField"));
        button.Bind(TemplatedControl.FontSizeProperty, button.GetResourceObservable("FontSizeBodyLarge"));
        button.Bind(ContentControl.ContentProperty, new Binding("Label"));
        button.Bind(Button.CommandProperty, new Binding("SelectCommand"));
        return button;
    });

    /// <summary>
    /// The FuncTemplate creates a new StackPanel each time a list asks for its panel, so both lists
    /// below can share it.
    /// </summary>
    internal static readonly FuncTemplate<Panel?> HorizontalItemsPanel =
        new(() => new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 });

    public PaymentView()
    {
        InitializeComponent();
        SummaryLinesList.ItemTemplate = OrderLineTemplate;
        TaxRowsList.ItemTemplate = SummaryRowTemplate;
        QuickCashList.ItemsPanel = HorizontalItemsPanel;
        EqualSplitList.ItemsPanel = HorizontalItemsPanel;
        // Each wrapper calls its builder method whenever the list builds the visual for an item.
        EqualSplitList.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildEqualSplitButton());
        SplitPartsList.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildSplitPartRow());
        TipOptionsList.ItemsPanel = new FuncTemplate<Panel?>(BuildTipOptionsPanel);
        TipOptionsList.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildOptionButton());
    }
}
