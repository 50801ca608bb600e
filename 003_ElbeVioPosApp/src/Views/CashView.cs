using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace ElbeVio.Pos.App.Views;

public partial class CashView : UserControl
{
    /// <summary>
    /// Builds one gauge per device item; all three bindings resolve against the inherited
    /// DataContext, so the item must expose Name, BatteryLevel and Status.
    /// </summary>
    private static Control BuildDeviceItem()
    {
        return new StackPanel
        {
            Spacing = 4,
            MinWidth = 40,
            [!ToolTip.TipProperty] = new Binding("Name"),
            Children =
            {
                new TextBlock
                {
                    Classes = { "muted", "caption" },
                    HorizontalAlignment = HorizontalAlignment.Center,
                    [!TextBlock.TextProperty] = new Binding("Name"),
                },
                new ProgressBar
                {
                    Orientation = Orientation.Vertical,
                    Minimum = 0, Maximum = 100,
                    [!RangeBase.ValueProperty] = new Binding("BatteryLevel"),
                    Width = 22, MinWidth = 22,
                    Height = 96, MinHeight = 96,
                    CornerRadius = new CornerRadius(6),
                    HorizontalAlignment = HorizontalAlignment.Center,
                },
                new TextBlock
                {
                    Classes = { "small" },
                    FontWeight = FontWeight.SemiBold,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    [!TextBlock.TextProperty] = new Binding("Status"),
                },
            },
        };
    }
}
