/*
 * Avalonia user control code-behind whose constructor only loads the control's XAML-defined
 * layout.
 */
using Avalonia.Controls;

namespace ElbeVio.Pos.App.Views;

public partial class DiscountDialogView : UserControl
{
    public DiscountDialogView()
    {
        // Without this call the control shows none of its markup.
        InitializeComponent();
    }
}
