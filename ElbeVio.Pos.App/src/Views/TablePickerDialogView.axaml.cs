using Avalonia.Controls;

namespace ElbeVio.Pos.App.Views;

public partial class TablePickerDialogView : UserControl
{
    public TablePickerDialogView()
    {
        InitializeComponent();
    }
}
