/*
 * Code-behind for an Avalonia user control whose layout comes from markup.
 */
using Avalonia.Controls;

namespace ElbeVio.Pos.App.Views;

public partial class CloseCashDialogView : UserControl
{
    public CloseCashDialogView()
    {
        // Loads the markup layout; without it the control stays empty.
        InitializeComponent();
    }
}
