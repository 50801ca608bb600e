/*
 * Code-behind for a user control whose layout comes from its markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace ElbeVio.Pos.App.Views;

public partial class TicketsView : UserControl
{
    public TicketsView()
    {
        // Loads the markup; named controls exist only after this call.
        InitializeComponent();
    }
}
