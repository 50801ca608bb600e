#pragma warning disable CS0105
#pragma warning restore CS0105
using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Primitives;
using global::Avalonia.Media;
namespace ElbeVio.Pos.App.Controls;
/// <summary>
/// Code-behind for the keypad; all key behaviour lives in the bound view model's KeyCommand, this
/// class only loads the markup.
/// </summary>
public class NumericKeypad : UserControl {
	public NumericKeypad() {
		this.InitializeComponent();
	}
	/// <summary>
	/// loadXaml false skips loading the markup.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
	[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	public void InitializeComponent(bool loadXaml = true) {
		if (loadXaml) {
			global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
		}
	}
}
