/*
 * Avalonia user control whose constructor only loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace ElbeVio.Pos.App.Views;

public partial class AuthorizeDialogView : UserControl
{
    public AuthorizeDialogView()
    {
        InitializeComponent();
    }
}
