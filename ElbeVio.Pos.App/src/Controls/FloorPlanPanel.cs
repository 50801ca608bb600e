using Avalonia;
using Avalonia.Controls;
using ElbeVio.Pos.App.ViewModels;

namespace ElbeVio.Pos.App.Controls;

/// <summary>
/// Plano de sala: coloca cada mesa (un <see cref="IFloorItem"/> como DataContext del hijo) en su
/// posición y tamaño, escalando la sala entera (<see cref="RoomWidth"/>×<see cref="RoomHeight"/>)
/// para que quepa en el espacio disponible sin deformarse.
/// </summary>
public class FloorPlanPanel : Panel
{
    public static readonly StyledProperty<double> RoomWidthProperty =
        AvaloniaProperty.Register<FloorPlanPanel, double>(nameof(RoomWidth));

    public static readonly StyledProperty<double> RoomHeightProperty =
        AvaloniaProperty.Register<FloorPlanPanel, double>(nameof(RoomHeight));

    static FloorPlanPanel()
    {
        AffectsMeasure<FloorPlanPanel>(RoomWidthProperty, RoomHeightProperty);
    }

    public double RoomWidth
    {
        get => GetValue(RoomWidthProperty);
        set => SetValue(RoomWidthProperty, value);
    }

    public double RoomHeight
    {
        get => GetValue(RoomHeightProperty);
        set => SetValue(RoomHeightProperty, value);
    }

    /// <summary>La sala a escala: su ancho y alto (o, si faltan, lo que ocupan las mesas).</summary>
    private Size Room()
    {
        double width = RoomWidth, height = RoomHeight;
        foreach (var child in Children)
        {
            if (child.DataContext is not IFloorItem item) continue;
            if (RoomWidth <= 0) width = Math.Max(width, item.X + item.Width);
            if (RoomHeight <= 0) height = Math.Max(height, item.Y + item.Height);
        }
        return new Size(Math.Max(1, width), Math.Max(1, height));
    }

    private double Scale(Size available, Size room)
    {
        var sx = double.IsInfinity(available.Width) ? 1 : available.Width / room.Width;
        var sy = double.IsInfinity(available.Height) ? 1 : available.Height / room.Height;
        return Math.Max(0, Math.Min(sx, sy));
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        var room = Room();
        var scale = Scale(availableSize, room);
        foreach (var child in Children)
        {
            child.Measure(child.DataContext is IFloorItem item
                ? new Size(item.Width * scale, item.Height * scale)
                : availableSize);
        }
        return new Size(room.Width * scale, room.Height * scale);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        var room = Room();
        var scale = Scale(finalSize, room);
        // La sala escalada queda centrada en el panel.
        var left = (finalSize.Width - room.Width * scale) / 2;
        var top = (finalSize.Height - room.Height * scale) / 2;
        foreach (var child in Children)
        {
            if (child.DataContext is IFloorItem item)
                child.Arrange(new Rect(left + item.X * scale, top + item.Y * scale, item.Width * scale, item.Height * scale));
            else
                child.Arrange(new Rect(finalSize));
        }
        return finalSize;
    }
}
