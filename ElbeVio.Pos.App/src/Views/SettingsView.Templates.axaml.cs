/*
 * Builds in code the controls for the settings view's repeated items: info rows, segment buttons,
 * bullet items and view option buttons, plus the panels that lay them out. Each builder returns a
 * new control tree, and its bindings resolve by name against whatever DataContext the item
 * receives. Styling comes from class names and from resources such as DividerBrush and TextBrush,
 * which are looked up from the control's place in the visual tree.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;

namespace ElbeVio.Pos.App.Views
{
    public partial class SettingsView
    {
        private static class Templates
        {
            public static Control BuildInfoRow()
            {
                var row = new Border();
                // GetResourceObservable resolves DividerBrush once the row is attached, and
                // updates the brush if that resource changes.
                row.Bind(Border.BorderBrushProperty, row.GetResourceObservable("DividerBrush"));
                // A border only at the bottom draws one divider line under each row.
                row.BorderThickness = new Thickness(0, 0, 0, 1);
                row.Padding = new Thickness(0, 6, 0, 6);

                // The Auto column sizes to the label text, and the star column gives the value all
                // remaining width. A long value therefore wraps within that width, right-aligned,
                // instead of squeezing the label.
                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("Auto,*"),
                    ColumnSpacing = 16
                };
                row.Child = grid;

                var label = new TextBlock();
                grid.Children.Add(label);
                label.Classes.Add("muted");
                label.Bind(TextBlock.TextProperty, new Binding("Label"));

                var value = new TextBlock();
                grid.Children.Add(value);
                Grid.SetColumn(value, 1);
                value.TextAlignment = TextAlignment.Right;
                value.TextWrapping = TextWrapping.Wrap;
                value.FontWeight = FontWeight.SemiBold;
                // Adds the "h3" class only while IsStrong is true and removes it when it turns
                // false.
                value.BindClass("h3", new Binding("IsStrong"), null);
                value.Bind(TextBlock.TextProperty, new Binding("Value"));

                return row;
            }

            public static Control BuildSegmentButton()
            {
                var button = new Button();
                button.Classes.Add("segment");
                button.Classes.Add("compact");
                // The "selected" class follows IsSelected, so styles can highlight the chosen
                // segment. A click runs the bound SelectCommand.
                button.BindClass("selected", new Binding("IsSelected"), null);
                button.HorizontalAlignment = HorizontalAlignment.Stretch;
                button.Bind(ContentControl.ContentProperty, new Binding("Label"));
                button.Bind(Button.CommandProperty, new Binding("SelectCommand"));
                return button;
            }

            /// <summary>
            /// A plain vertical stack; each bullet item brings its own two-column grid.
            /// </summary>
            public static Panel BuildBulletListPanel()
            {
                return new StackPanel { Spacing = 6 };
            }

            public static Control BuildBulletItem()
            {
                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("Auto,*"),
                    ColumnSpacing = 8
                };

                var bullet = new TextBlock();
                grid.Children.Add(bullet);
                bullet.Text = "•";
                bullet.FontWeight = FontWeight.Bold;

                var text = new TextBlock();
                grid.Children.Add(text);
                Grid.SetColumn(text, 1);
                text.TextWrapping = TextWrapping.Wrap;
                text.Bind(TextBlock.ForegroundProperty, text.GetResourceObservable("TextBrush"));
                // A binding with no path binds to the DataContext itself, so each item object is
                // shown directly as the text.
                text.Bind(TextBlock.TextProperty, new Binding());

                return grid;
            }

            public static Panel BuildSegmentPanel()
            {
                // With Rows set to 1, UniformGrid puts every child in one row of equal-width
                // columns. For example, three segments each get a third of the width, minus the
                // spacing.
                return new UniformGrid { Rows = 1, ColumnSpacing = 4 };
            }

            public static Panel BuildStackListPanel()
            {
                return new StackPanel { Spacing = 6 };
            }

            public static Panel BuildViewOptionPanel()
            {
                return new UniformGrid { Rows = 1, ColumnSpacing = 10 };
            }

            public static Control BuildViewOption()
            {
                var button = new Button();
                button.Classes.Add("viewOption");
                button.BindClass("selected", new Binding("IsSelected"), null);
                // When IsAvailable is false the button is disabled, so clicking it cannot run
                // SelectCommand.
                button.Bind(InputElement.IsEnabledProperty, new Binding("IsAvailable"));
                button.MinHeight = 96;
                button.Bind(Button.CommandProperty, new Binding("SelectCommand"));

                // Title and description stack vertically inside the button, and both wrap to the
                // button's width.
                var content = new StackPanel();
                button.Content = content;
                content.Spacing = 4;

                var title = new TextBlock();
                content.Children.Add(title);
                title.FontWeight = FontWeight.Bold;
                title.TextWrapping = TextWrapping.Wrap;
                title.Bind(TextBlock.TextProperty, new Binding("Title"));

                var description = new TextBlock();
                content.Children.Add(description);
                description.Classes.Add("small");
                description.Opacity = 0.8;
                description.TextWrapping = TextWrapping.Wrap;
                description.Bind(TextBlock.TextProperty, new Binding("Description"));

                return button;
            }

            public static Panel BuildCompactSegmentPanel()
            {
                // Same layout as BuildSegmentPanel, exposed as its own builder.
                return new UniformGrid { Rows = 1, ColumnSpacing = 4 };
            }
        }
    }
}
