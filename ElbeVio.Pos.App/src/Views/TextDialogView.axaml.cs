/*
 * Avalonia user control code-behind; its layout comes from paired XAML markup.
 */
using Avalonia;
using Avalonia.Controls;

namespace ElbeVio.Pos.App.Views;

public partial class TextDialogView : UserControl
{
    public TextDialogView()
    {
        // Loads the XAML layout; without this call the control renders empty.
        InitializeComponent();
    }
}
