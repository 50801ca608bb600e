using Avalonia.Controls;

namespace ElbeVio.Pos.App.Views;

/// <summary>
/// Drawer &amp; cash control view.
/// </summary>
public partial class CashView : UserControl
{
    public CashView()
    {
        // Loads the XAML markup; named controls such as AmountBox stay null until it runs.
        InitializeComponent();
    }
}
