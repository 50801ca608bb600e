/*
 * Avalonia user control whose constructor only loads its paired XAML markup.
 */
using Avalonia.Controls;

namespace ElbeVio.Pos.App.Views;

public partial class PairingView : UserControl
{
    public PairingView()
    {
        InitializeComponent();
    }
}
