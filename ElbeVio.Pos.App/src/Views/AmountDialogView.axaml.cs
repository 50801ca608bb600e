/*
 * Avalonia user control whose layout comes entirely from its paired markup.
 */
using Avalonia.Controls;

namespace ElbeVio.Pos.App.Views;

public partial class AmountDialogView : UserControl
{
    public AmountDialogView()
    {
        // Loads the markup's controls; without it the view stays empty.
        InitializeComponent();
    }
}
