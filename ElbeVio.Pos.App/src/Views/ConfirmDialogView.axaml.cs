using Avalonia.Controls;

namespace ElbeVio.Pos.App.Views;

/// <summary>
/// Standard confirmation dialog.
/// </summary>
public partial class ConfirmDialogView : UserControl
{
    /// <summary>
    /// Texts, visibility and commands bind to ConfirmDialogViewModel via compiled bindings.
    /// </summary>
    public ConfirmDialogView()
    {
        InitializeComponent();
    }
}
