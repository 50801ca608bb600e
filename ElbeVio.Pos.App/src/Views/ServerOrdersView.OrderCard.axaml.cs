/*
 * Builds, in code, the visual tree for one order card: a clickable button whose content is a
 * four-row grid holding a header, a title, an item summary and a footer. None of the bindings
 * names a source, so each one resolves against the DataContext the card inherits, and that object
 * must expose the bound property names. Selection, lateness and the action's emphasis appear only
 * as style classes switched on and off by bindings. The caller supplies the name scope where the
 * footer's action button is registered.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;

namespace ElbeVio.Pos.App.Views;

public partial class ServerOrdersView : UserControl
{
    public ServerOrdersView()
    {
        InitializeComponent();
    }

    private static Control BuildOrderCard(INameScope nameScope)
    {
        // The whole card is a Button, so a click anywhere outside the nested action runs
        // SelectCommand, and the selected class follows IsSelected.
        var card = new Button();
        card.Classes.Add("orderCard");
        card.BindClass("selected", new Binding("IsSelected"), null!);
        card.Bind(Button.CommandProperty, new Binding("SelectCommand"));

        // Row 2 is star-sized, so the summary takes any spare height while the header, title and
        // footer keep their natural sizes.
        var layout = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto,*,Auto"),
            RowSpacing = 4
        };
        card.Content = layout;

        // The star middle column gives the subtitle whatever width the badge and elapsed time
        // leave, and the subtitle trims with an ellipsis when it overflows.
        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            ColumnSpacing = 8
        };
        layout.Children.Add(header);

        var badge = new Border();
        badge.Classes.Add("badge");
        header.Children.Add(badge);

        var badgeText = new TextBlock();
        badgeText.Bind(TextBlock.TextProperty, new Binding("NumberText"));
        badge.Child = badgeText;

        var subtitle = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        subtitle.Classes.Add("muted");
        subtitle.Classes.Add("small");
        Grid.SetColumn(subtitle, 1);
        subtitle.Bind(TextBlock.TextProperty, new Binding("Subtitle"));
        header.Children.Add(subtitle);

        var elapsed = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center
        };
        elapsed.Classes.Add("small");
        elapsed.Classes.Add("muted");
        Grid.SetColumn(elapsed, 2);
        // The late class is present only while IsLate is true.
        elapsed.BindClass("late", new Binding("IsLate"), null!);
        elapsed.Bind(TextBlock.TextProperty, new Binding("AgeText"));
        header.Children.Add(elapsed);

        var title = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetRow(title, 1);
        // The title uses FontSizeBodyLarge only when an application exists and the resource
        // resolves to a double; otherwise it keeps the default size.
        var app = Application.Current;
        if (app is not null && app.TryFindResource("FontSizeBodyLarge", out var fontSize) && fontSize is double size)
        {
            title.FontSize = size;
        }
        title.Bind(TextBlock.TextProperty, new Binding("Title"));
        layout.Children.Add(title);

        // With LineHeight 20 and MaxLines 2, the summary shows at most two wrapped lines, about 40
        // pixels, and ends in an ellipsis if more text follows.
        var summary = new TextBlock
        {
            FontSize = 14,
            TextWrapping = TextWrapping.Wrap,
            MaxLines = 2,
            TextTrimming = TextTrimming.CharacterEllipsis,
            LineHeight = 20,
            VerticalAlignment = VerticalAlignment.Top
        };
        summary.Classes.Add("muted");
        Grid.SetRow(summary, 2);
        summary.Bind(TextBlock.TextProperty, new Binding("ItemsText"));
        layout.Children.Add(summary);

        var footer = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            ColumnSpacing = 10
        };
        Grid.SetRow(footer, 3);
        layout.Children.Add(footer);

        var totals = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        footer.Children.Add(totals);

        var amount = new TextBlock { FontSize = 17 };
        amount.Classes.Add("amount");
        amount.Bind(TextBlock.TextProperty, new Binding("TotalText"));
        totals.Children.Add(amount);

        var status = new TextBlock();
        status.Classes.Add("muted");
        status.Classes.Add("caption");
        status.Bind(TextBlock.TextProperty, new Binding("PaidText"));
        totals.Children.Add(status);

        // The action button sits inside the card button and carries its own PrimaryCommand,
        // separate from the card's SelectCommand.
        var action = new Button
        {
            Padding = new Thickness(16, 0, 16, 0),
            FontSize = 14
        };
        Grid.SetColumn(action, 1);
        action.BindClass("primary", new Binding("ActionIsPrimary"), null!);
        action.Bind(ContentControl.ContentProperty, new Binding("ActionText"));
        action.Bind(Button.CommandProperty, new Binding("PrimaryCommand"));
        // The action button stays in the layout tree but is hidden whenever HasPrimaryAction is false.
        action.Bind(Visual.IsVisibleProperty, new Binding("HasPrimaryAction"));
        action.Name = "OrderCardAction";
        // Registering the button as OrderCardAction in the supplied scope lets code holding that
        // scope look it up by name.
        nameScope.Register("OrderCardAction", action);
        footer.Children.Add(action);

        return card;
    }
}
