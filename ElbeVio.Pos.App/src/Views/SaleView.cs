/*
 * Builds, in code, the visual template for one sale line: a bordered row whose bindings resolve
 * against the row's data context. BuildAccountLine nests a full-width select button holding a
 * three-column summary (quantity, name and details, badge plus amount) above a control strip that
 * appears only while the line is selected. ApplyBodyFontSize applies the shared body font size
 * from resources to the summary's text blocks. The remove button is registered in the caller's
 * name scope so it can be found by name.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;

namespace ElbeVio.Pos.App.Views;

public partial class SaleView : UserControl
{
    /// <summary>
    /// Returns a new, unattached control tree on each call; the caller supplies the scope that
    /// receives the remove button's name.
    /// </summary>
    private Control BuildAccountLine(INameScope nameScope)
    {
        var line = new Border();
        line.Classes.Add("line");
        // Toggles the "selected" style class from IsSelected, the same flag that later shows or
        // hides the line controls.
        line.BindClass("selected", new Binding("IsSelected"), null);

        var layout = new StackPanel();
        line.Child = layout;

        var selectButton = new Button();
        layout.Children.Add(selectButton);
        // Padding, minimum height and corner radius are zeroed so the button adds no chrome of its
        // own and the whole summary acts as the click target for SelectCommand.
        selectButton.Classes.Add("ghost");
        selectButton.Padding = new Thickness(0);
        selectButton.MinHeight = 0;
        selectButton.CornerRadius = new CornerRadius(0);
        selectButton.HorizontalAlignment = HorizontalAlignment.Stretch;
        selectButton.HorizontalContentAlignment = HorizontalAlignment.Stretch;
        selectButton.FontWeight = FontWeight.Normal;
        selectButton.Bind(Button.CommandProperty, new Binding("SelectCommand"));

        var summary = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("32,*,Auto")
        };
        selectButton.Content = summary;

        var quantity = new TextBlock();
        summary.Children.Add(quantity);
        quantity.Classes.Add("amount");
        quantity.Classes.Add("muted");
        ApplyBodyFontSize(quantity);
        quantity.Bind(TextBlock.TextProperty, new Binding("QuantityText"));

        var details = new StackPanel();
        summary.Children.Add(details);
        Grid.SetColumn(details, 1);
        details.Spacing = 2;

        var name = new TextBlock();
        details.Children.Add(name);
        ApplyBodyFontSize(name);
        name.FontWeight = FontWeight.SemiBold;
        name.TextWrapping = TextWrapping.Wrap;
        name.Bind(TextBlock.TextProperty, new Binding("Name"));

        var notes = new TextBlock();
        details.Children.Add(notes);
        notes.Classes.Add("muted");
        notes.Classes.Add("small");
        notes.TextWrapping = TextWrapping.Wrap;
        notes.Bind(TextBlock.TextProperty, new Binding("DetailText"));
        // The notes block takes no space in the stack unless HasDetail is true.
        notes.Bind(Visual.IsVisibleProperty, new Binding("HasDetail"));

        var caption = new TextBlock();
        details.Children.Add(caption);
        caption.Classes.Add("subtle");
        caption.Classes.Add("caption");
        caption.Bind(TextBlock.TextProperty, new Binding("StatusText"));

        var trailing = new StackPanel();
        summary.Children.Add(trailing);
        Grid.SetColumn(trailing, 2);
        trailing.Orientation = Orientation.Horizontal;
        trailing.Spacing = 6;
        trailing.Margin = new Thickness(8, 0, 0, 0);
        trailing.VerticalAlignment = VerticalAlignment.Top;

        var courseBadge = new Border();
        trailing.Children.Add(courseBadge);
        courseBadge.Classes.Add("badge");
        courseBadge.Classes.Add("course");
        // The badge is shown only when CourseText is neither null nor empty, so lines without a
        // course take no room for it.
        courseBadge.Bind(Visual.IsVisibleProperty, new Binding("CourseText") { Converter = StringConverters.IsNotNullOrEmpty });

        var courseText = new TextBlock();
        courseBadge.Child = courseText;
        courseText.Bind(TextBlock.TextProperty, new Binding("CourseText"));

        var total = new TextBlock();
        trailing.Children.Add(total);
        total.Classes.Add("muted");
        ApplyBodyFontSize(total);
        total.FontWeight = FontWeight.SemiBold;
        total.Bind(TextBlock.TextProperty, new Binding("LineAmountText"));

        var lineControls = new Grid();
        layout.Children.Add(lineControls);
        lineControls.ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto");
        lineControls.ColumnSpacing = 8;
        // The 32-pixel left margin matches the quantity column, so the controls start under the
        // name column.
        lineControls.Margin = new Thickness(32, 10, 0, 0);
        lineControls.Bind(Visual.IsVisibleProperty, new Binding("IsSelected"));

        var decrementButton = new Button();
        lineControls.Children.Add(decrementButton);
        decrementButton.Classes.Add("lineCtl");
        decrementButton.Content = "Quitar 1";
        decrementButton.Bind(Button.CommandProperty, new Binding("RemoveOneCommand"));
        // "Quitar 1" stays in column 0 and is shown only when CanRemoveOne is true; the star
        // column 1 pushes the remove button to the right edge.
        decrementButton.Bind(Visual.IsVisibleProperty, new Binding("CanRemoveOne"));

        var removeButton = new Button();
        lineControls.Children.Add(removeButton);
        Grid.SetColumn(removeButton, 2);
        removeButton.Classes.Add("lineCtl");
        removeButton.Classes.Add("danger");
        removeButton.Bind(ContentControl.ContentProperty, new Binding("RemoveText"));
        removeButton.Bind(Button.CommandProperty, new Binding("RemoveCommand"));
        removeButton.Name = "RemoveAccountLineButton";
        // Setting Name alone does not register the control here, because it is created in code
        // rather than loaded from markup; registering it in the passed scope lets it be looked up
        // by this fixed name.
        nameScope.Register("RemoveAccountLineButton", removeButton);

        return line;
    }

    private void ApplyBodyFontSize(TextBlock textBlock)
    {
        // TryFindResource searches from this view outward; if the key is missing or not a double,
        // the text block keeps its default size.
        if (this.TryFindResource("FontSizeBody", out var value) && value is double size)
        {
            textBlock.FontSize = size;
        }
    }
}
