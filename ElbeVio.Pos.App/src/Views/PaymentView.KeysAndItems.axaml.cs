/*
 * Handles keyboard shortcuts for the payment screen and builds several item controls in code. A
 * tunnelling KeyDown handler is attached to the window's top level while the view is in the visual
 * tree, and removed when it leaves. The handler acts only when this view's PaymentViewModel is the
 * overlay currently shown and no modifier key is held. The static builders create an equal-split
 * button, a split-part row, a wrap panel for tip options and an option button. Each builder binds
 * to properties of whatever item becomes its DataContext and takes sizes and radii from
 * application resources through SetStaticResource.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using ElbeVio.Pos.App.Controls;
using ElbeVio.Pos.App.ViewModels;

namespace ElbeVio.Pos.App.Views;

public partial class PaymentView : UserControl
{
    protected override void OnAttachedToVisualTree(Avalonia.VisualTreeAttachmentEventArgs e)
    {
        base.OnAttachedToVisualTree(e);
        // Registering on the top level with tunnel routing lets the view see keys before the
        // focused control handles them, wherever focus is.
        TopLevel.GetTopLevel(this)?.AddHandler(InputElement.KeyDownEvent, OnKeyDown, RoutingStrategies.Tunnel);
    }

    protected override void OnDetachedFromVisualTree(Avalonia.VisualTreeAttachmentEventArgs e)
    {
        // The handler is removed from the top level found through the attachment point. If it
        // stayed registered, OnKeyDown would keep running after the view is gone.
        TopLevel.GetTopLevel(e.AttachmentPoint)?.RemoveHandler(InputElement.KeyDownEvent, OnKeyDown);
        base.OnDetachedFromVisualTree(e);
    }

    private void OnKeyDown(object? sender, KeyEventArgs e)
    {
        // Keys are left to other handlers unless this view shows a payment with no dialog on top.
        if (DataContext is not PaymentViewModel vm || (TopLevel.GetTopLevel(this)?.DataContext as MainWindowViewModel)?.Overlay.Current != vm) return;
        // Any held modifier, such as Ctrl with 1, leaves the key to other handlers.
        if (e.KeyModifiers != KeyModifiers.None) return;

        switch (e.Key)
        {
            case Key.Escape:
                // In split mode Escape runs SelectCashCommand instead of cancelling the payment.
                if (vm.IsSplit) vm.SelectCashCommand.Execute(null);
                else vm.CancelCommand.Execute(null);
                e.Handled = true;
                break;

            // 1 and 2 pick cash or card while no amount is being typed; otherwise the digits go to
            // the keypad.
            case Key.D1 or Key.NumPad1 when vm.KeypadEntry is null:
                vm.SelectCashCommand.Execute(null);
                e.Handled = true;
                break;

            case Key.D2 or Key.NumPad2 when vm.KeypadEntry is null:
                vm.SelectCardCommand.Execute(null);
                e.Handled = true;
                break;
        }
    }

    private static void SetStaticResource(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        // Looks the key up for the application's current theme variant. If there is no application
        // or the key is missing, the property keeps its current value. The value is set once, so
        // later theme changes are not applied.
        if (Application.Current is { } app && app.TryFindResource(key, app.ActualThemeVariant, out var value))
            target.SetValue(property, value);
    }

    private static Button BuildEqualSplitButton()
    {
        var button = new Button
        {
            FontWeight = FontWeight.SemiBold,
            HorizontalContentAlignment = HorizontalAlignment.Center,
        };
        // The "selected" style class follows the item's IsSelected.
        button.BindClass("selected", new Binding("IsSelected"), null!);
        SetStaticResource(button, Layoutable.MinWidthProperty, "FieldHeight");
        SetStaticResource(button, Layoutable.MinHeightProperty, "FieldHeight");
        SetStaticResource(button, TemplatedControl.CornerRadiusProperty, "RadiusField");
        SetStaticResource(button, TemplatedControl.FontSizeProperty, "FontSizeLead");
        button.Bind(ContentControl.ContentProperty, new Binding("Label"));
        button.Bind(Button.CommandProperty, new Binding("ApplyCommand"));
        ToolTip.SetTip(button, "Dividir en partes iguales");
        return button;
    }

    private static Border BuildSplitPartRow()
    {
        var border = new Border
        {
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(0, 6),
        };
        // Unlike SetStaticResource, the resource observable keeps the divider brush updated when
        // the resource changes, such as on a theme switch.
        border.Bind(Border.BorderBrushProperty, border.GetResourceObservable("DividerBrush"));

        // The method text fills the remaining width, while the amount and the remove button size
        // to their content, 12 pixels apart.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
            ColumnSpacing = 12,
        };
        border.Child = grid;

        // With no column set, the label sits in column 0.
        var label = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        SetStaticResource(label, TextBlock.FontSizeProperty, "FontSizeBodyLarge");
        label.Bind(TextBlock.TextProperty, new Binding("MethodText"));
        grid.Children.Add(label);

        var amount = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(amount, 1);
        amount.Classes.Add("amount");
        SetStaticResource(amount, TextBlock.FontSizeProperty, "FontSizeLead");
        amount.Bind(TextBlock.TextProperty, new Binding("AmountText"));
        grid.Children.Add(amount);

        var remove = new Button();
        Grid.SetColumn(remove, 2);
        remove.Classes.Add("danger");
        remove.Classes.Add("icon");
        remove.Bind(Button.CommandProperty, new Binding("RemoveCommand"));
        ToolTip.SetTip(remove, "Quitar esta parte");
        var icon = new StrokeIcon { Size = 18 };
        SetStaticResource(icon, StrokeIcon.DataProperty, "IconTrash");
        remove.Content = icon;
        grid.Children.Add(remove);

        return border;
    }

    private static WrapPanel BuildTipOptionsPanel()
    {
        var panel = new WrapPanel();
        // Template priority sets the 8-pixel gaps below local values, so a value set directly on
        // the panel replaces them.
        panel.SetValue(WrapPanel.ItemSpacingProperty, 8d, BindingPriority.Template);
        panel.SetValue(WrapPanel.LineSpacingProperty, 8d, BindingPriority.Template);
        return panel;
    }

    private static Button BuildOptionButton()
    {
        var button = new Button { Padding = new Thickness(14, 0) };
        button.BindClass("selected", new Binding("IsSelected"), null!);
        SetStaticResource(button, Layoutable.MinHeightProperty, "ControlHeight");
        SetStaticResource(button, TemplatedControl.CornerRadiusProperty, "RadiusField");
        button.Bind(ContentControl.ContentProperty, new Binding("Text"));
        button.Bind(Button.CommandProperty, new Binding("ApplyCommand"));
        // Options whose IsAvailable is false are hidden and take no room in the wrap panel.
        button.Bind(Visual.IsVisibleProperty, new Binding("IsAvailable"));
        return button;
    }
}
