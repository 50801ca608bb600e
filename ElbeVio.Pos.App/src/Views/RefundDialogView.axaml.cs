/*
 * Avalonia user control whose code only loads its paired markup layout.
 */
using Avalonia.Controls;

namespace ElbeVio.Pos.App.Views;

public partial class RefundDialogView : UserControl
{
    /// <summary>
    /// InitializeComponent builds the controls declared in the markup, so it must run first.
    /// </summary>
    public RefundDialogView() => InitializeComponent();
}
