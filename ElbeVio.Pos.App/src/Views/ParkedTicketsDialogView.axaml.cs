/*
 * Avalonia control code-behind whose constructor only builds its markup-defined layout.
 */
using ElbeVio.Pos.App.ViewModels;

using Avalonia.Controls;
using Avalonia.Interactivity;

namespace ElbeVio.Pos.App.Views;

public partial class ParkedTicketsDialogView : UserControl
{
    public ParkedTicketsDialogView()
    {
        // Without this call the control shows no markup content.
        InitializeComponent();
    }
}
