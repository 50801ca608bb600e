/*
 * Builds Avalonia templates that put selectable chip buttons in a horizontal row and lay columns
 * out in a one-row grid. Each chip binds by name to its item's IsSelected, Text and SelectCommand.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
#nullable disable
namespace ElbeVio.Pos.App.Views;

public partial class ServerOrdersView : UserControl
{
  private static ITemplate<Panel> CreateChipPanelTemplate() => new FuncTemplate<Panel>(() => new StackPanel
  {
    Orientation = Orientation.Horizontal,
    Spacing = 8.0
  });

  private static IDataTemplate CreateChipTemplate() => new FuncDataTemplate<object>((item, scope) =>
  {
    Button button = new Button();
    button.Classes.Add("chip");
    // Adds or removes the selected class as the item's IsSelected changes, so chip styles can mark
    // the current choice.
    button.BindClass("selected", new Binding("IsSelected"), null);
    button.Bind(ContentControl.ContentProperty, new Binding("Text"));
    button.Bind(Button.CommandProperty, new Binding("SelectCommand"));
    return button;
  });

  /// <summary>
  /// With Rows fixed at 1 and no column count set, each child gets its own equal-width column, so
  /// three children make three columns 16 apart.
  /// </summary>
  private static ITemplate<Panel> CreateColumnsPanelTemplate() => new FuncTemplate<Panel>(() => new UniformGrid
  {
    Rows = 1,
    ColumnSpacing = 16.0
  });
}
