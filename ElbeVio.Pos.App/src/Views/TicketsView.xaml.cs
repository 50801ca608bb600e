/*
 * Code-behind for a tickets view that turns keyboard and click input into view-model commands and
 * builds chip templates in code. Unmodified digit keys go to the view model's digit command while
 * its keypad is shown. Back, Escape and Enter are only logged before normal handling. The chip
 * builder binds each button's selected class, content and command to paths on the item, so
 * category and option chips differ only in the content path.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using ElbeVio.Pos.App.ViewModels;
using ElbeVio.Pos.Core.Diagnostics;

namespace ElbeVio.Pos.App.Views;

public partial class TicketsView : UserControl
{
    private void SplitModifier_Click(object? sender, RoutedEventArgs e)
    {
        // The command runs only when CanExecute allows it, and it takes no parameter.
        if (DataContext is TicketsViewModel vm && vm.SplitCommand.CanExecute(null))
            vm.SplitCommand.Execute(null);
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        // Only keys pressed without modifiers are looked at, so with Ctrl or Shift held every key
        // falls straight through to base handling.
        if (e.KeyModifiers == KeyModifiers.None)
        {
            // Top-row and numpad digits map to the same char, so both D7 and NumPad7 give '7'.
            char? digit = e.Key switch
            {
                Key.D0 or Key.NumPad0 => '0',
                Key.D1 or Key.NumPad1 => '1',
                Key.D2 or Key.NumPad2 => '2',
                Key.D3 or Key.NumPad3 => '3',
                Key.D4 or Key.NumPad4 => '4',
                Key.D5 or Key.NumPad5 => '5',
                Key.D6 or Key.NumPad6 => '6',
                Key.D7 or Key.NumPad7 => '7',
                Key.D8 or Key.NumPad8 => '8',
                Key.D9 or Key.NumPad9 => '9',
                _ => null
            };

            if (digit is char ch)
            {
                Diag.Log($"[TicketsView.OnKeyDown] Digit {ch} intercepted by view-level handler -> Invoke(Digit)");
                // If the keypad is hidden or the command refuses the digit, the event stays
                // unhandled and carries on to base.OnKeyDown.
                if (DataContext is TicketsViewModel vm && vm.IsKeypadVisible && vm.DigitCommand.CanExecute(ch))
                {
                    vm.DigitCommand.Execute(ch);
                    // Marking the event handled and returning skips base handling for a digit that
                    // was already used.
                    e.Handled = true;
                    return;
                }
            }

            var action = e.Key switch
            {
                Key.Back => "Back",
                Key.Escape => "Escape",
                Key.Enter => "Enter",
                _ => null
            };

            // These keys are only logged here and the event is left unhandled.
            if (action != null)
                Diag.Log($"[TicketsView.OnKeyDown] Key {e.Key} ({action}) forwarded to MainWindow keyboard router");
        }

        base.OnKeyDown(e);
    }

    private static ITemplate<Panel?> CreateChipsPanel() =>
        new FuncTemplate<Panel?>(() => new WrapPanel
        {
            ItemSpacing = 8,
            LineSpacing = 8
        });

    private IDataTemplate CreateCategoryChip() =>
        new FuncDataTemplate<object>((_, _) => CreateChip("IsSelected", "Name", "SelectCommand"));

    private IDataTemplate CreateOptionChip() =>
        new FuncDataTemplate<object>((_, _) => CreateChip("IsSelected", "Label", "SelectCommand"));

    private static ITemplate<Panel?> CreateCompactStack() =>
        new FuncTemplate<Panel?>(() => new StackPanel
        {
            Spacing = 2
        });

    private Button CreateChip(string selectedPath, string contentPath, string commandPath)
    {
        var button = new Button();
        button.Classes.Add("chip");
        button.BindClass("selected", new Binding(selectedPath), null);

        // A fixed height is set only when a ControlHeight resource is found and is a double;
        // otherwise the button keeps its default sizing.
        if (this.TryFindResource("ControlHeight", out var height) && height is double value)
        {
            button.MinHeight = value;
            button.Height = value;
        }

        button.Bind(ContentControl.ContentProperty, new Binding(contentPath));
        button.Bind(Button.CommandProperty, new Binding(commandPath));
        return button;
    }
}
