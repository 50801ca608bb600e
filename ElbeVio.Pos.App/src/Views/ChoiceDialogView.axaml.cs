/*
 * Avalonia user control whose constructor only loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace ElbeVio.Pos.App.Views;

public partial class ChoiceDialogView : UserControl
{
    public ChoiceDialogView() => InitializeComponent();
}
