#pragma warning disable CS0105
#pragma warning restore CS0105
using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Primitives;
using global::Avalonia.Media;
namespace ElbeVio.Pos.App.Controls;
/// <summary>
/// Code-behind for the keypad; all key behaviour lives in the bound NumericEntry's PressCommand, this
/// class only loads the markup.
/// </summary>
public partial class NumericKeypad : UserControl {
	public NumericKeypad() {
		this.InitializeComponent();
	}
}
