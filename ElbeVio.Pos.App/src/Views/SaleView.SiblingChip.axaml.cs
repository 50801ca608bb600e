/*
 * Builds sale-view controls in code: a category chip whose bindings read IsSelected,
 * SelectCommand, ColorBrush, IsVirtual and Name from the chip's data context, and a FitGrid bound
 * to CategoryPager. Each call returns a new control, so the two methods share no state.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using ElbeVio.Pos.App.Controls;

namespace ElbeVio.Pos.App.Views;

public partial class SaleView : UserControl
{
    private static Button BuildSiblingCategoryChip()
    {
        var chip = new Button();
        chip.Classes.Add("sibling");
        // Applies the "selected" class whenever IsSelected is true.
        chip.BindClass("selected", new Binding("IsSelected"), null);
        // Clicking the chip runs the bound item's SelectCommand.
        chip.Bind(Button.CommandProperty, new Binding("SelectCommand"));
        chip.Name = "SiblingCategoryChip";

        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6d
        };
        chip.Content = panel;

        var dot = new Ellipse();
        panel.Children.Add(dot);
        dot.Classes.Add("siblingDot");
        dot.Bind(Shape.FillProperty, new Binding("ColorBrush"));
        // The "!" negates IsVirtual, so the fixed groups (Todo, Ofertas, Más vendidos) show no colour dot.
        dot.Bind(Visual.IsVisibleProperty, new Binding("!IsVirtual"));

        var name = new TextBlock();
        panel.Children.Add(name);
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        name.VerticalAlignment = VerticalAlignment.Center;
        // Names wider than 170 units are cut with an ellipsis, so one long name cannot stretch its
        // chip without limit.
        name.MaxWidth = 170d;
        name.TextTrimming = TextTrimming.CharacterEllipsis;

        return chip;
    }

    private static FitGrid BuildCategoryGrid()
    {
        var grid = new FitGrid();
        grid.Bind(FitGrid.PagerProperty, new Binding("CategoryPager"));
        // Alpha 0x00 makes the brush fully transparent, yet a non-null background still lets empty
        // areas of the grid receive pointer input; Template priority lets styles or local values
        // replace it.
        grid.SetValue(Panel.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu), BindingPriority.Template);
        return grid;
    }
}
