/*
 * Code-behind for a server-orders view that fills three named ItemsControls from a
 * ServerOrdersViewModel. After the XAML loads, it gives the item and method lists code-built
 * panels and templates when the XAML set none. Each data-context change or load then points the
 * lists at the view model's Orders, Items and Methods collections.
 */
using System.Diagnostics.CodeAnalysis;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

using ElbeVio.Pos.App.ViewModels;

namespace ElbeVio.Pos.App.Views;

public partial class ServerOrdersView : UserControl {
    public ServerOrdersView() {
        AvaloniaXamlLoader.Load(this);
        ApplyTemplates();
        // Syncing on both events binds the lists whether the data context arrives before or after
        // the view loads.
        DataContextChanged += (_, _) => Sync();
        Loaded += (_, _) => Sync();
    }

    private void Sync() {
        // A missing or different data context leaves the current ItemsSource values as they are.
        if (DataContext is not ServerOrdersViewModel vm) {
            return;
        }
        Bind("ServerOrdersList", vm.Orders);
        Bind("ServerOrderItemsList", vm.Items);
        Bind("ServerOrderMethodsList", vm.Methods);
    }

    /// <summary>
    /// A name with no matching ItemsControl is skipped; a value that is not IEnumerable sets
    /// ItemsSource to null.
    /// </summary>
    private void Bind(string name, [NotNull] object value) {
        if (this.FindControl<ItemsControl>(name) is { } c) {
            c.ItemsSource = value as System.Collections.IEnumerable;
        }
    }

    private void ApplyTemplates() {
        // Templates are added only when ItemTemplate is still null, so a template defined in XAML
        // wins.
        if (this.FindControl<ItemsControl>("ServerOrderItemsList") is { ItemTemplate: null } items) {
            items.ItemsPanel = new FuncTemplate<Panel?>(() => new StackPanel { Spacing = 8 });
            items.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildItemRow());
        }
        if (this.FindControl<ItemsControl>("ServerOrderMethodsList") is { ItemTemplate: null } methods) {
            methods.ItemsPanel = new FuncTemplate<Panel?>(() => new UniformGrid { Columns = 2, ColumnSpacing = 10, RowSpacing = 10 });
            methods.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildMethodButton());
        }
    }

    private static Control BuildItemRow() {
        // The name fills the remaining width and wraps, and the total sits in an Auto-width column
        // on the right.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), ColumnSpacing = 8 };

        var name = new TextBlock { FontSize = 14, TextWrapping = TextWrapping.Wrap };
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        grid.Children.Add(name);

        var total = new TextBlock { FontSize = 14, FontWeight = FontWeight.SemiBold };
        Grid.SetColumn(total, 1);
        total.Bind(TextBlock.TextProperty, new Binding("Total"));
        grid.Children.Add(total);

        return grid;
    }

    private Control BuildMethodButton() {
        var button = new Button();
        button.Classes.Add("stretch");
        // The primary and danger classes switch on and off with each item's IsSelected and
        // IsDanger values.
        button.BindClass("primary", new Binding("IsSelected"), null);
        button.BindClass("danger", new Binding("IsDanger"), null);
        button.MinHeight = 52;
        // The lookup starts from this view, and the radius is applied only if RadiusField resolves
        // to a CornerRadius.
        if (this.TryFindResource("RadiusField", out var radius) && radius is CornerRadius corner) {
            button.CornerRadius = corner;
        }
        button.Bind(ContentControl.ContentProperty, new Binding("Label"));
        button.Bind(Button.CommandProperty, new Binding("SelectCommand"));
        return button;
    }
}
