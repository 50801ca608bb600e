/*
 * Avalonia user control whose constructor only loads its markup-defined content.
 */
using Avalonia.Controls;

namespace ElbeVio.Pos.App.Views;

public partial class SettingsView : UserControl
{
    public SettingsView()
    {
        // Without this generated call, no markup-declared child controls are built.
        InitializeComponent();
    }
}
