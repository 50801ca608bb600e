using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using ElbeVio.Pos.App.ViewModels;

namespace ElbeVio.Pos.App.Views;

public partial class CashView : UserControl
{
    public CashView()
    {
        InitializeComponent();
        ShiftHoursList.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildHourBar());
    }

    // Pins the shift-summary scrollers vertically while letting them scroll
    // horizontally (swipe / wide content). Two independent components per
    // scroller: (1) a Preview-level handler that rewrites the WHEEL gesture
    // to vertical-only (vertical wheel > horizontal wheel), and (2) a hard
    // clamp that snaps Offset.Y back to its measured vertical origin on every
    // change. Together they guarantee no up/down scroll and seamless
    // horizontal freedom for trackpad swipes / trackball rolls / mouse
    // shift+wheel.
    protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
    {
        base.OnAttachedToVisualTree(e);

        HookScrollerClamp(ShiftTypesScroll);
        HookScrollerClamp(ShiftHoursStrip.ScrollViewer);
        HookScrollerClamp(ShiftUsersScroll);
        HookScrollerClamp(ShiftProductsScroll);
    }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        FixLastCloseRows();
    }

    /// <summary>
    /// Sizes "Ultimo corte" rows explicitly for the side layout. ItemsControl
    /// hands its items an unbounded width (items are made layout-transparent,
    /// see its ScrollViewer InnerPanel override), so every row measured to its
    /// content and wrapped the date — one char per line. Dock.Right children
    /// respect their given width, so the band takes the space left after the
    /// title and every row Dock.Fill truncates within it.
    /// </summary>
    private void FixLastCloseRows()
    {
        var parent = LastCloseRows.Parent;
        // Sizing is skipped unless the parent is a Panel with at least two children and
        // LastCloseRows is not its second child.
        if (parent is not Panel panel || panel.Children.Count < 2 ||
            ReferenceEquals(panel.Children[1], LastCloseRows))
            return;

        // Measuring with infinite space yields the panel's unconstrained content width.
        panel.Measure(Avalonia.Size.Infinity);
        // The margin is 4 units, or 30% of the width when that is smaller. A width of 200 gives a
        // margin of 4 and rows 196 wide. A width of 10 gives a margin of 3 and rows 7 wide.
        var margin = System.Math.Min(4.0, panel.DesiredSize.Width * 0.3);
        LastCloseRows.Width = System.Math.Max(0, panel.DesiredSize.Width - margin);
    }

    private static void HookScrollerClamp(ScrollViewer? sv)
    {
        if (sv == null) return;

        // (1) Rewrite the gesture BEFORE the ScrollViewer's own wheel
        //     handling sees it. Preview tunnels ScrollViewer → child, so we
        //     run first. Mutating e.Delta in place means the ScrollViewer
        //     computes vertical offset = 0 and horizontal = e.Delta.X * 50.
        //     Result: vertical wheel and trackball-up/down deltas are
        //     suppressed; horizontal wheel / trackpad swipe pass through.
        sv.AddHandler(
            InputElement.PointerWheelChangedEvent,
            VerticalLock_PreviewWheel,
            RoutingStrategies.Tunnel,
            /* handledEventsToo */ true);

        // NaN marks that no resting position has been captured yet.
        var lastY = double.NaN;
        static double ClampY(ScrollViewer s) =>
            System.Math.Max(0, s.Extent.Height - s.Viewport.Height);

        // Capture vertical resting position whenever Extent/Viewport changes
        // (initial layout, item additions/removals, theme/font scale change).
        // This is the single source of truth for "where Y=0 lives".
        sv.PropertyChanged += (_, e) =>
        {
            if (e.Property == ScrollViewer.ExtentProperty ||
                e.Property == ScrollViewer.ViewportProperty)
            {
                // Min keeps the resting position within the maximum vertical offset. With an
                // extent of 300 and a viewport of 200 the maximum is 100, so an offset of 150
                // rests at 100. Content that fits gives 0.
                lastY = System.Math.Min(sv.Offset.Y, ClampY(sv));
            }
        };

        // Hard backstop: whatever slips past the Preview handler (pen, touch,
        // programmatic scroll, gesture leakage) snaps Offset.Y back. Offset.X
        // is left to the user — horizontal scrolling stays unlocked.
        sv.PropertyChanged += (_, e) =>
        {
            if (e.Property != ScrollViewer.OffsetProperty) return;
            // If the offset changes before any Extent or Viewport change has been seen, the
            // resting position defaults to the top.
            if (double.IsNaN(lastY)) lastY = 0;
            // The 0.5 tolerance ignores sub-pixel drift. Setting Offset raises this handler again,
            // but the difference is then zero, so it stops there.
            if (System.Math.Abs(sv.Offset.Y - lastY) > 0.5)
                sv.Offset = new Vector(sv.Offset.X, lastY);
        };
    }

    /// <summary>
    /// Pre-bubble rewrite for ScrollViewer wheel events: zero the vertical
    /// component of the gesture so vertical mouse-wheel ticks and trackball
    /// up/down rolls produce no scroll, while horizontal mouse-wheel and
    /// two-finger trackpad swipes pass through unchanged. The hard clamp in
    /// OnAttachedToVisualTree catches anything else that might still leak.
    /// </summary>
    private static void VerticalLock_PreviewWheel(object? sender, PointerWheelEventArgs e)
    {
        // Only a purely vertical wheel is marked handled. A diagonal swipe or Shift+wheel (which the
        // ScrollViewer turns horizontal) passes through, and the clamp puts any vertical part back.
        if (e.Delta.Y != 0 && e.Delta.X == 0 && e.KeyModifiers != KeyModifiers.Shift) e.Handled = true;
    }
}
