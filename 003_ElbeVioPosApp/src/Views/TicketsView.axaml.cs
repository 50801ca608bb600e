using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Platform;

namespace ElbeVio.Pos.App.Views;

public partial class TicketsView : UserControl
{
    /// <summary>
    /// Code-behind for the tickets screen; the layout itself is defined in XAML.
    /// </summary>
    public TicketsView()
    {
        // Loads the XAML layout, so named controls are null until this runs.
        InitializeComponent();
    }
}
