using Avalonia.Controls;
using Avalonia.Controls.Primitives;

namespace ElbeVio.Pos.App.Controls;

/// <summary>
/// Tira horizontal desplazable (pestañas, chips, barras): un ScrollViewer que solo se mueve en
/// horizontal. <see cref="ScrollViewer"/> lo expone para quien engancha sus desplazamientos.
/// </summary>
public class ScrollStrip : ScrollViewer
{
    public ScrollStrip()
    {
        HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
        VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
    }

    protected override Type StyleKeyOverride => typeof(ScrollViewer);

    public ScrollViewer ScrollViewer => this;
}
