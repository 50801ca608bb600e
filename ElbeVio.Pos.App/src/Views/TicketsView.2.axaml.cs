/*
 * Avalonia user control whose constructor builds its content from the markup.
 */
using Avalonia.Controls;

namespace ElbeVio.Pos.App.Views;

public partial class TicketsView : UserControl
{
    public TicketsView()
    {
        // Loads the markup, so its controls exist only after this call.
        InitializeComponent();
    }
}
