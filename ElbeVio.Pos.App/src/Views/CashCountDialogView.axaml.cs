/*
 * Avalonia user control whose constructor loads its markup-defined layout via InitializeComponent.
 */
using Avalonia.Controls;

namespace ElbeVio.Pos.App.Views;

public partial class CashCountDialogView : UserControl
{
    public CashCountDialogView()
    {
        InitializeComponent();
    }
}
