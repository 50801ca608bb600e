using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;

namespace ElbeVio.Pos.App.Controls;

/// <summary>
/// Barra de páginas de una rejilla paginada: anterior, «n / m» y siguiente. Su DataContext es el
/// paginador (FitPager); solo se ve cuando hay más de una página.
/// </summary>
public class PagerBar : UserControl
{
    public PagerBar()
    {
        HorizontalAlignment = HorizontalAlignment.Center;
        VerticalAlignment = VerticalAlignment.Bottom;
        this.Bind(IsVisibleProperty, new Binding("HasPages") { FallbackValue = false });

        var previous = Arrow("IconChevronLeft", "PreviousPageCommand", "Página anterior");
        var next = Arrow("IconChevronRight", "NextPageCommand", "Página siguiente");
        var text = new TextBlock { Classes = { "pagerText" }, VerticalAlignment = VerticalAlignment.Center, MinWidth = 64, TextAlignment = Avalonia.Media.TextAlignment.Center };
        text.Bind(TextBlock.TextProperty, new Binding("PageText"));
        text.Bind(ToolTip.TipProperty, new Binding("PageLabel"));

        Content = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 12,
            Margin = new Thickness(0, 8, 0, 0),
            Children = { previous, text, next },
        };
    }

    private static Button Arrow(string icon, string command, string tip)
    {
        var glyph = new StrokeIcon { Size = 22, StrokeThickness = 2 };
        glyph.Bind(StrokeIcon.DataProperty, glyph.GetResourceObservable(icon));
        var button = new Button { Classes = { "pagerArrow" }, Content = glyph };
        button.Bind(Button.CommandProperty, new Binding(command));
        ToolTip.SetTip(button, tip);
        return button;
    }
}
