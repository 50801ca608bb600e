/*
 * Wires item layouts and item templates onto the named list controls once the markup is loaded, so
 * that each list shows its items in a fixed visual form. Most option lists share a one-row panel
 * of segment buttons. Other lists get their panels and item controls from builders on Templates.
 * The terminal and sync lists lay their rows out in two columns, and each row is built by
 * CreateSettingRow, which binds to the row item's Label, Value and IsStrong by path.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace ElbeVio.Pos.App.Views;

public partial class SettingsView : UserControl
{
    public SettingsView()
    {
        // This runs first because the named list fields used below are set up while the markup
        // loads.
        InitializeComponent();

        // Option lists: one row of segment buttons each.
        foreach (var list in new[] { KindsList, PapersList, ThemesList, ScalesList, TicketSidesList, TileSizesList,
                     StaleHoursList, ColumnChoicesList, DrawerPulseList, PreviewKindsList })
        {
            // Rows = 1 with no column count sets the column count to the item count, so four
            // options give four equal-width buttons in one row.
            list.ItemsPanel = SingleRowPanelTemplate;
            list.ItemTemplate = new FuncDataTemplate<object>((_, _) => Templates.BuildSegmentButton());
        }
        WindowsPrintersList.ItemsPanel = new FuncTemplate<Panel?>(Templates.BuildStackListPanel);
        WindowsPrintersList.ItemTemplate = new FuncDataTemplate<object>((_, _) => Templates.BuildSegmentButton());
        PrintModesList.ItemsPanel = new FuncTemplate<Panel?>(Templates.BuildViewOptionPanel);
        PrintModesList.ItemTemplate = new FuncDataTemplate<object>((_, _) => Templates.BuildViewOption());
        WizardTipsList.ItemsPanel = new FuncTemplate<Panel?>(Templates.BuildBulletListPanel);
        WizardTipsList.ItemTemplate = new FuncDataTemplate<object>((_, _) => Templates.BuildBulletItem());
        DriverRowsList.ItemTemplate = new FuncDataTemplate<object>((_, _) => Templates.BuildInfoRow());
        foreach (var rows in new[] { TerminalRowsList, SyncRowsList })
        {
            // Two columns fill left to right, so six rows of settings become three lines of two.
            rows.ItemsPanel = TwoColumnPanelTemplate;
            rows.ItemTemplate = SettingRowTemplate;
        }
    }

    /// <summary>
    /// These are expression-bodied properties, so each read builds a new template object and no
    /// list shares an instance with another.
    /// </summary>
    internal static ITemplate<Panel?> SingleRowPanelTemplate =>
        new FuncTemplate<Panel?>(() => new UniformGrid { Rows = 1, ColumnSpacing = 4 });

    internal static ITemplate<Panel?> TwoColumnPanelTemplate =>
        new FuncTemplate<Panel?>(() => new UniformGrid { Columns = 2, ColumnSpacing = 28 });

    internal static IDataTemplate SettingRowTemplate =>
        new FuncDataTemplate<object>((_, _) => CreateSettingRow());

    /// <summary>
    /// Binds by path to Label, Value and IsStrong on whatever item is the DataContext. An item
    /// lacking them simply leaves that part unset.
    /// </summary>
    private static Control CreateSettingRow()
    {
        var label = new TextBlock();
        label.Classes.Add("muted");
        label.Bind(TextBlock.TextProperty, new Binding("Label"));

        var value = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            TextTrimming = TextTrimming.CharacterEllipsis,
            FontWeight = FontWeight.SemiBold
        };
        // The label's Auto column is sized to its text, and the value takes the remaining width,
        // trimming with an ellipsis. The tooltip binding below shows the full value.
        Grid.SetColumn(value, 1);
        // The h3 class follows IsStrong, so the flagged value gets the larger style.
        value.BindClass("h3", new Binding("IsStrong"), null);
        value.Bind(TextBlock.TextProperty, new Binding("Value"));
        value.Bind(ToolTip.TipProperty, new Binding("Value"));

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            ColumnSpacing = 16
        };
        grid.Children.Add(label);
        grid.Children.Add(value);

        var border = new Border
        {
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(0, 6, 0, 6),
            Child = grid
        };
        // A dynamic resource keeps the divider brush updated when the resource changes. Only the
        // bottom edge has thickness, so consecutive rows are separated by one line.
        border.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("DividerBrush"));
        return border;
    }
}
