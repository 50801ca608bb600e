/*
 * Builds the per-hour bar gauge for the cash view in code: a vertical column with the hour label,
 * a vertical progress bar and a value caption, all driven by bindings to each item's data.
 */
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
    /// Builds one gauge per hour bar; all three bindings resolve against the inherited
    /// DataContext, so the item must expose Label, Percent and ValueText.
    /// </summary>
    private static Control BuildHourBar()
    {
        // The StackPanel stacks its three children vertically (its default orientation); the
        // tooltip repeats Label. The bar's fixed 0–100 range means Percent is read as a
        // percentage, so Percent 25 fills about 24 of its 96 pixels.
        return new StackPanel
        {
            Spacing = 4,
            MinWidth = 40,
            [!ToolTip.TipProperty] = new Binding("Label"),
            Children =
            {
                new TextBlock
                {
                    // These style classes change appearance only where a matching style selector
                    // exists.
                    Classes = { "muted", "caption" },
                    HorizontalAlignment = HorizontalAlignment.Center,
                    [!TextBlock.TextProperty] = new Binding("Label"),
                },
                new ProgressBar
                {
                    Orientation = Orientation.Vertical,
                    Minimum = 0, Maximum = 100,
                    [!RangeBase.ValueProperty] = new Binding("Percent"),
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
                    [!TextBlock.TextProperty] = new Binding("ValueText"),
                },
            },
        };
    }
}
