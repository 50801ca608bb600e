/*
 * Defines a user control whose layout comes from paired XAML.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace ElbeVio.Pos.App.Views;

public partial class SaleView : UserControl
{
    public SaleView()
    {
        // Fills this instance from its markup during construction.
        AvaloniaXamlLoader.Load(this);
    }
}
