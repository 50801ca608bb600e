using Avalonia.Controls;
using ElbeVio.Pos.App.ViewModels;
using Avalonia.Input;

namespace ElbeVio.Pos.App.Views;

public partial class CashView : UserControl { }
