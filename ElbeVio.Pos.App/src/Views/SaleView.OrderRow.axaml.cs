/*
 * Builds in code the visual for one order in a list: a bottom-bordered row holding a clickable
 * summary button with an optional action button beneath it. Every binding reads from the row's
 * data context, the order item, except the row button's command, which is taken from the view
 * model of the nearest enclosing UserControl. The action button is registered under a fixed name
 * in the caller's name scope.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace ElbeVio.Pos.App.Views;

public partial class SaleView : UserControl
{
    private Control BuildOrderRow(INameScope nameScope)
    {
        var root = new Border();
        // Binding to the resource observable keeps the divider brush in step with later resource
        // changes, unlike the one-time lookups further down.
        root.Bind(Border.BorderBrushProperty, root.GetResourceObservable("DividerBrush"));
        root.BorderThickness = new Thickness(0, 0, 0, 1);
        root.Padding = new Thickness(0, 4, 0, 8);

        var stack = new StackPanel
        {
            Spacing = 4,
            VerticalAlignment = VerticalAlignment.Top,
        };
        root.Child = stack;

        // Row button: opens the order through the view's own view model.
        var rowButton = new Button();
        stack.Children.Add(rowButton);
        rowButton.Classes.Add("row");
        rowButton.Padding = new Thickness(8, 6, 8, 6);
        rowButton.MinHeight = 52;
        // The row's own DataContext is the order, so the command path climbs to the ancestor
        // UserControl and reads its DataContext instead.
        rowButton.Bind(Button.CommandProperty, new Binding("DataContext.OpenPanelOrderCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(UserControl),
            },
        });
        // An empty Binding passes the whole order item as the command parameter.
        rowButton.Bind(Button.CommandParameterProperty, new Binding());

        // Column 0 holds the dot across both rows, column 1 stacks title over subtitle, and column
        // 2 stacks total over age.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto"),
            ColumnSpacing = 8,
            RowSpacing = 2,
        };
        rowButton.Content = grid;

        var dot = new Ellipse();
        grid.Children.Add(dot);
        Grid.SetRowSpan(dot, 2);
        dot.Classes.Add("dot");
        // Each class is present only while its flag is true; if no stage flag is true the dot
        // keeps just the "dot" class.
        dot.BindClass("brand", new Binding("IsNewStage"), null!);
        dot.BindClass("ink", new Binding("IsReadyStage"), null!);
        dot.BindClass("muted", new Binding("IsPreparingStage"), null!);
        dot.VerticalAlignment = VerticalAlignment.Center;

        var title = new TextBlock();
        grid.Children.Add(title);
        Grid.SetColumn(title, 1);
        title.FontWeight = FontWeight.SemiBold;
        title.TextTrimming = TextTrimming.CharacterEllipsis;
        title.Bind(TextBlock.TextProperty, new Binding("Title"));

        var amount = new TextBlock();
        grid.Children.Add(amount);
        Grid.SetColumn(amount, 2);
        amount.Classes.Add("amount");
        amount.Classes.Add("small");
        amount.Bind(TextBlock.TextProperty, new Binding("TotalText"));

        var caption = new TextBlock();
        grid.Children.Add(caption);
        Grid.SetRow(caption, 1);
        Grid.SetColumn(caption, 1);
        caption.Classes.Add("muted");
        caption.Classes.Add("caption");
        caption.TextTrimming = TextTrimming.CharacterEllipsis;
        caption.Bind(TextBlock.TextProperty, new Binding("Subtitle"));

        var age = new TextBlock();
        grid.Children.Add(age);
        Grid.SetRow(age, 1);
        Grid.SetColumn(age, 2);
        age.Classes.Add("muted");
        age.Classes.Add("caption");
        // The "late" class is added only while IsLate is true.
        age.BindClass("late", new Binding("IsLate"), null!);
        age.HorizontalAlignment = HorizontalAlignment.Right;
        age.Bind(TextBlock.TextProperty, new Binding("AgeText"));

        // Optional action for the order, shown below the row.
        var orderAction = new Button();
        stack.Children.Add(orderAction);
        orderAction.Classes.Add("stretch");
        orderAction.BindClass("primary", new Binding("ActionIsPrimary"), null!);
        // Both resource reads happen once, at build time; if a resource is missing or not a
        // double, the button keeps its default MinHeight or FontSize.
        if (this.TryFindResource("ControlHeight", out var controlHeight) && controlHeight is double minHeight)
            orderAction.MinHeight = minHeight;
        orderAction.Margin = new Thickness(8, 0, 8, 0);
        if (this.TryFindResource("FontSizeSmall", out var fontSizeSmall) && fontSizeSmall is double fontSize)
            orderAction.FontSize = fontSize;
        orderAction.Bind(ContentControl.ContentProperty, new Binding("ActionText"));
        orderAction.Bind(Button.CommandProperty, new Binding("PrimaryCommand"));
        // The action button stays hidden unless HasPrimaryAction is true.
        orderAction.Bind(Visual.IsVisibleProperty, new Binding("HasPrimaryAction"));
        orderAction.Name = "PanelOrderAction";
        // Every call registers this same name, so each row needs its own name scope.
        nameScope.Register("PanelOrderAction", orderAction);

        return root;
    }
}
