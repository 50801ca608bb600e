/*
 * Avalonia user control code-behind that only builds its markup-defined layout.
 */
using Avalonia.Controls;

namespace ElbeVio.Pos.App.Views;

public partial class ModifierDialogView : UserControl
{
    /// <summary>
    /// InitializeComponent loads the XAML; without it the control shows nothing.
    /// </summary>
    public ModifierDialogView() => InitializeComponent();
}
