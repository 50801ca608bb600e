namespace ElbeVio.Pos.App.Views;

using Avalonia.Controls;

public partial class SaleView : UserControl
{
}
