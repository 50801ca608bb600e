/*
 * Builds the visual tree for one ticket line in code and exposes it as a reusable data template.
 * Texts, flags and per-line commands bind to the line's own data context. The note, options and
 * course commands, and the course button's visibility, go through FromSale to the DataContext of
 * the nearest ancestor UserControl. Font sizes and icon geometry come from resource keys through
 * BindResource. The options and course buttons are registered by name in the template's name
 * scope.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using ElbeVio.Pos.App.Controls;

namespace ElbeVio.Pos.App.Views;

/// <summary>
/// Panel principal de venta con la lista de líneas del ticket.
/// Los comandos de nota, opciones y plato llegan del <see cref="ViewModels.SaleViewModel"/>
/// padre por DataContext (hereda del UserControl raíz).
/// </summary>
public partial class SaleView : UserControl
{
    /// <summary>
    /// Plantilla de una línea del ticket: fila pulsable con cantidad, nombre, detalle,
    /// plato e importe, y controles de la línea visibles solo cuando está seleccionada.
    /// </summary>
    public static readonly FuncDataTemplate<object> LineTemplate = new((_, scope) => BuildLine(scope));

    /// <summary>
    /// Called by LineTemplate for each line it builds and returns the root Border. The Border holds
    /// a StackPanel whose first child is the tappable summary row and whose second is the controls
    /// grid, so the controls appear below the summary.
    /// </summary>
    private static Control BuildLine(INameScope scope)
    {
        var root = new Border();
        root.Classes.Add("line");
        // The "selected" style class follows IsSelected. The controls grid binds its visibility to
        // the same property, so the highlight and the controls switch together.
        root.BindClass("selected", new Binding("IsSelected"), null);

        var panel = new StackPanel();
        root.Child = panel;

        // Fila principal: seleccionar la línea.
        var selectButton = new Button
        {
            Padding = new Thickness(0),
            MinHeight = 0,
            CornerRadius = new CornerRadius(0),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            FontWeight = FontWeight.Normal,
        };
        selectButton.Classes.Add("ghost");
        // The whole summary grid becomes this button's content, so a tap anywhere on the row runs
        // the line's SelectCommand.
        selectButton.Bind(Button.CommandProperty, new Binding("SelectCommand"));
        panel.Children.Add(selectButton);

        // The first column is a fixed 32 for the quantity. The controls grid uses a left margin of
        // 32 to line up under the name column, so change both together.
        var summary = new Grid { ColumnDefinitions = new ColumnDefinitions("32,*,Auto") };
        selectButton.Content = summary;

        var quantity = new TextBlock();
        quantity.Classes.Add("amount");
        // Resolved from resources rather than set directly, so the size follows whatever
        // "FontSizeBody" resolves to for this control.
        BindResource(quantity, TextBlock.FontSizeProperty, "FontSizeBody");
        quantity.Bind(TextBlock.TextProperty, new Binding("QuantityText"));
        summary.Children.Add(quantity);

        var texts = new StackPanel { Spacing = 2 };
        Grid.SetColumn(texts, 1);
        summary.Children.Add(texts);

        var name = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            TextWrapping = TextWrapping.Wrap,
        };
        BindResource(name, TextBlock.FontSizeProperty, "FontSizeBody");
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        texts.Children.Add(name);

        var detail = new TextBlock { TextWrapping = TextWrapping.Wrap };
        detail.Classes.Add("muted");
        detail.Classes.Add("small");
        detail.Bind(TextBlock.TextProperty, new Binding("DetailText"));
        // With HasDetail false the detail text is hidden, so only the name shows under the
        // quantity.
        detail.Bind(Visual.IsVisibleProperty, new Binding("HasDetail"));
        texts.Children.Add(detail);

        var trailing = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            Margin = new Thickness(8, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Top,
        };
        // The badge, icon and total sit in the Auto column, so the star column keeps the remaining
        // width and long names wrap instead of pushing the total out.
        Grid.SetColumn(trailing, 2);
        summary.Children.Add(trailing);

        var courseBadge = new Border();
        courseBadge.Classes.Add("badge");
        courseBadge.Classes.Add("course");
        courseBadge.Bind(Visual.IsVisibleProperty, new Binding("HasCourse"));
        var courseText = new TextBlock();
        courseText.Bind(TextBlock.TextProperty, new Binding("CourseText"));
        courseBadge.Child = courseText;
        trailing.Children.Add(courseBadge);

        var kitchenIcon = new StrokeIcon
        {
            Size = 14,
            VerticalAlignment = VerticalAlignment.Center,
        };
        kitchenIcon.Classes.Add("muted");
        BindResource(kitchenIcon, StrokeIcon.DataProperty, "IconFlame");
        kitchenIcon.Bind(Visual.IsVisibleProperty, new Binding("IsKitchen"));
        ToolTip.SetTip(kitchenIcon, "Va a cocina");
        trailing.Children.Add(kitchenIcon);

        var total = new TextBlock { FontWeight = FontWeight.SemiBold };
        BindResource(total, TextBlock.FontSizeProperty, "FontSizeBody");
        total.Bind(TextBlock.TextProperty, new Binding("LineTotalText"));
        trailing.Children.Add(total);

        // Controles de la línea, solo con la línea seleccionada.
        var controls = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,Auto,Auto,Auto,*,Auto"),
            ColumnSpacing = 8,
            Margin = new Thickness(32, 10, 0, 0),
        };
        // The whole controls row appears only for the selected line.
        controls.Bind(Visual.IsVisibleProperty, new Binding("IsSelected"));
        panel.Children.Add(controls);

        // No column is set, so the decrement button stays in column 0. The columns are: 0 minus, 1
        // plus, 2 note or options, 3 course, 4 star spacer, 5 remove.
        var decrement = new Button { Padding = new Thickness(0) };
        decrement.Classes.Add("lineCtl");
        decrement.Bind(Button.CommandProperty, new Binding("DecrementCommand"));
        ToolTip.SetTip(decrement, "Quitar una unidad");
        var minusIcon = new StrokeIcon { Size = 18 };
        BindResource(minusIcon, StrokeIcon.DataProperty, "IconMinus");
        decrement.Content = minusIcon;
        controls.Children.Add(decrement);

        var increment = new Button { Padding = new Thickness(0) };
        Grid.SetColumn(increment, 1);
        increment.Classes.Add("lineCtl");
        increment.Bind(Button.CommandProperty, new Binding("IncrementCommand"));
        ToolTip.SetTip(increment, "Añadir una unidad");
        var plusIcon = new StrokeIcon { Size = 18 };
        BindResource(plusIcon, StrokeIcon.DataProperty, "IconPlus");
        increment.Content = plusIcon;
        controls.Children.Add(increment);

        var note = new Button { Content = "Nota" };
        Grid.SetColumn(note, 2);
        note.Classes.Add("lineCtl");
        // Nota and Opciones share column 2 and are bound to opposite values of HasOptionGroups, so only
        // one of them shows at a time. Changing either column or binding alone would stack both
        // buttons or leave the slot empty.
        note.Bind(Visual.IsVisibleProperty, new Binding("!HasOptionGroups"));
        note.Bind(Button.CommandProperty, FromSale("EditNoteCommand"));
        controls.Children.Add(note);

        var options = new Button { Content = "Opciones", Name = "LineOptionsButton" };
        Grid.SetColumn(options, 2);
        options.Classes.Add("lineCtl");
        options.Bind(Visual.IsVisibleProperty, new Binding("HasOptionGroups"));
        // Registered under the same name in the scope passed to BuildLine, so code with access to
        // that scope can find this line's options button by name.
        scope.Register("LineOptionsButton", options);
        ToolTip.SetTip(options, "Cambiar opciones y nota");
        options.Bind(Button.CommandProperty, FromSale("EditLineOptionsCommand"));
        controls.Children.Add(options);

        var course = new Button { Name = "CourseButton" };
        Grid.SetColumn(course, 3);
        course.Classes.Add("lineCtl");
        // The label comes from the line, but visibility and command come from the sale.
        course.Bind(ContentControl.ContentProperty, new Binding("CourseButtonText"));
        scope.Register("CourseButton", course);
        // Visibility comes from the sale, not the line: courses belong to table accounts, so every
        // line hides the course button together outside a table.
        course.Bind(Visual.IsVisibleProperty, FromSale("HasTable"));
        course.Bind(Button.CommandProperty, FromSale("ChooseCourseCommand"));
        controls.Children.Add(course);

        var remove = new Button { Content = "Quitar" };
        // Column 4 is the only star column and stays empty, so it absorbs spare width and pushes
        // Quitar to the right edge.
        Grid.SetColumn(remove, 5);
        remove.Classes.Add("lineCtl");
        remove.Classes.Add("danger");
        remove.Bind(Button.CommandProperty, new Binding("RemoveCommand"));
        controls.Children.Add(remove);

        return root;
    }

    /// <summary>
    /// The template's own DataContext is the line, so this walks up to the first UserControl
    /// ancestor and reads its DataContext. For example, FromSale("HasTable") produces the path
    /// "DataContext.HasTable" on that ancestor. A nearer UserControl wrapping the list would become
    /// the source instead.
    /// </summary>
    private static Binding FromSale(string path) => new($"DataContext.{path}")
    {
        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
    };

    /// <summary>
    /// The value is resolved from the control's position in the tree and tracked as an observable,
    /// so the bound property updates whenever the resource for that key changes.
    /// </summary>
    private static void BindResource(Control control, AvaloniaProperty property, string key) =>
        control.Bind(property, control.GetResourceObservable(key));
}
