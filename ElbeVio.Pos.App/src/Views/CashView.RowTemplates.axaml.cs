/*
 * Builds two list-row templates for the cash view in code: a summary line with a label and an
 * amount, and a movement row with an arrow tile, a title and subtitle, and an amount. Each static
 * template ignores its arguments and calls a builder, so every item gets its own new control tree.
 * All row content comes from bindings resolved against the row's DataContext. Brushes, icon shapes
 * and font size come from resource observables, so they follow whichever resources the row's
 * position in the tree provides.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using ElbeVio.Pos.App.Controls;

namespace ElbeVio.Pos.App.Views;

public partial class CashView : UserControl
{
    /// <summary>
    /// The template instance is shared by every list that uses it. The controls it produces are not
    /// shared, and their binding paths resolve only once a data item becomes the row's DataContext.
    /// </summary>
    public static IDataTemplate SummaryLineTemplate { get; } =
        new FuncDataTemplate<object>((_, _) => BuildSummaryLine());

    public static IDataTemplate MovementTemplate { get; } =
        new FuncDataTemplate<object>((_, _) => BuildMovement());

    private static Control BuildSummaryLine()
    {
        // Only the bottom edge has thickness, so each row draws a divider beneath it. The brush is
        // bound rather than set because DividerBrush can only be found once the border is attached
        // to a tree that holds that resource.
        var border = new Border
        {
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(0, 7, 0, 7)
        };
        border.Bind(Border.BorderBrushProperty, border.GetResourceObservable("DividerBrush"));

        // With "*,Auto", the amount in column 1 keeps its full measured width and the label takes
        // what is left. This is why a long label trims with an ellipsis instead of pushing the
        // amount aside.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            ColumnSpacing = 8
        };
        border.Child = grid;

        var label = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
        label.Classes.Add("muted");
        // The "h3" class follows IsStrong through the binding, so total rows get the larger style
        // on both label and amount while other rows keep "muted" and "amount" alone.
        label.BindClass("h3", new Binding("IsStrong"), null!);
        label.Bind(TextBlock.TextProperty, new Binding("Label"));
        grid.Children.Add(label);

        var amount = new TextBlock();
        Grid.SetColumn(amount, 1);
        amount.Classes.Add("amount");
        amount.BindClass("h3", new Binding("IsStrong"), null!);
        amount.Bind(TextBlock.TextProperty, new Binding("Value"));
        grid.Children.Add(amount);

        return border;
    }

    private static Control BuildMovement()
    {
        var border = new Border
        {
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(0, 10, 0, 10)
        };
        border.Bind(Border.BorderBrushProperty, border.GetResourceObservable("DividerBrush"));

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            ColumnSpacing = 12
        };
        border.Child = grid;

        // A fixed 40 by 40 tile in the Auto column keeps the text column starting at the same x
        // position whichever arrow is visible.
        var tile = new Border { Width = 40, Height = 40 };
        tile.Classes.Add("iconTile");
        grid.Children.Add(tile);

        var iconPanel = new Panel();
        tile.Child = iconPanel;

        var inIcon = new StrokeIcon
        {
            Size = 18,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        inIcon.Bind(StrokeIcon.DataProperty, inIcon.GetResourceObservable("IconArrowDown"));
        // Both arrows sit stacked in one panel and each shows only while its flag is true; if
        // IsIn and IsOut are both false the tile stays empty, and if both are true the two
        // arrows overlap.
        inIcon.Bind(Visual.IsVisibleProperty, new Binding("IsIn"));
        iconPanel.Children.Add(inIcon);

        var outIcon = new StrokeIcon
        {
            Size = 18,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        outIcon.Bind(StrokeIcon.DataProperty, outIcon.GetResourceObservable("IconArrowUp"));
        outIcon.Bind(Visual.IsVisibleProperty, new Binding("IsOut"));
        iconPanel.Children.Add(outIcon);

        // The text stack fills the star column between tile and amount. Because the title wraps, a
        // long title makes the row taller, and the vertical centering keeps the amount aligned to
        // the middle.
        var texts = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 2
        };
        Grid.SetColumn(texts, 1);
        grid.Children.Add(texts);

        var title = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            TextWrapping = TextWrapping.Wrap
        };
        title.Bind(TextBlock.TextProperty, new Binding("Title"));
        texts.Children.Add(title);

        var subtitle = new TextBlock();
        subtitle.Classes.Add("muted");
        subtitle.Classes.Add("small");
        subtitle.Bind(TextBlock.TextProperty, new Binding("Subtitle"));
        texts.Children.Add(subtitle);

        var amount = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(amount, 2);
        amount.Classes.Add("amount");
        // As a local binding, this resource-driven size takes precedence over any font size that a
        // style for the "amount" class sets.
        amount.Bind(TextBlock.FontSizeProperty, amount.GetResourceObservable("FontSizeBodyLarge"));
        amount.Bind(TextBlock.TextProperty, new Binding("AmountText"));
        grid.Children.Add(amount);

        return border;
    }
}
