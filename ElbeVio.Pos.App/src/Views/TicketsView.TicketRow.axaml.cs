/*
 * Builds in code one clickable row of a ticket list: a Button whose content is a three-column grid
 * holding the ticket's text, its status badges and its total. Every visible value and flag comes
 * from a binding against the row's data context, so one built row follows whatever context it is
 * given. Look is left to style classes and one resource lookup.
 */
namespace ElbeVio.Pos.App.Views
{
    using System;
    using global::Avalonia;
    using global::Avalonia.Controls;
    using global::Avalonia.Data;
    using global::Avalonia.Layout;
    using global::Avalonia.Media;

    public partial class TicketsView : UserControl
    {
        private partial class TicketRowBuilder
        {
            /// <summary>
            /// Builds one ticket row; every binding resolves against the row's data context,
            /// expected to be a TicketRowViewModel.
            /// </summary>
            public static object BuildTicketRow(IServiceProvider serviceProvider)
            {
                // The whole row is the Button, so a click anywhere on it runs the bound
                // SelectCommand.
                var row = new Button { MinHeight = 60.0 };
                row.Classes.Add("row");
                // BindClass adds "selected" while IsSelected is true and removes it when false, so
                // styles can highlight the chosen row.
                row.BindClass("selected", new Binding("IsSelected"), null);
                row.Bind(Button.CommandProperty, new Binding("SelectCommand"));

                // The star column takes all width left over after the two Auto columns, which size
                // to the badges and the amount.
                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
                    ColumnSpacing = 12.0
                };
                row.Content = grid;

                var info = new StackPanel
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    Spacing = 2.0
                };
                // No Grid.SetColumn call here, so the info stack stays in column 0, the stretching
                // column.
                grid.Children.Add(info);

                var number = new TextBlock { FontWeight = FontWeight.SemiBold };
                // The size is read from the FontSizeBodyLarge resource and follows it if that
                // resource changes at runtime.
                number.Bind(TextBlock.FontSizeProperty, number.GetResourceObservable("FontSizeBodyLarge"));
                number.Bind(TextBlock.TextProperty, new Binding("Number"));
                info.Children.Add(number);

                var time = new TextBlock();
                time.Classes.Add("muted");
                time.Classes.Add("small");
                time.Bind(TextBlock.TextProperty, new Binding("TimeText"));
                info.Children.Add(time);

                // Wrapping with a 420 cap keeps a long rejection reason from stretching the first
                // column into the badges.
                var notice = new TextBlock
                {
                    TextWrapping = TextWrapping.Wrap,
                    MaxWidth = 420.0,
                    HorizontalAlignment = HorizontalAlignment.Left
                };
                notice.Classes.Add("error");
                notice.Classes.Add("small");
                notice.Bind(TextBlock.TextProperty, new Binding("RejectionReason"));
                // Hidden when IsRejected is false, so no empty error line takes space under the
                // sale number.
                notice.Bind(Visual.IsVisibleProperty, new Binding("IsRejected"));
                info.Children.Add(notice);

                var badges = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 6.0,
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(badges, 1);
                grid.Children.Add(badges);

                // Each badge shows only while its flag is true, so any mix can appear at once, in
                // this left-to-right order.
                badges.Children.Add(CreateBadge("Abono", "IsRefund", "danger"));
                badges.Children.Add(CreateBadge("Abonada", "IsRefunded"));
                badges.Children.Add(CreateBadge("Abono parcial", "IsPartiallyRefunded"));
                badges.Children.Add(CreateBadge("Pendiente", "IsPendingSync", "warn"));
                // "Rechazada" is bound to the same IsRejected flag as the notice text, so the two
                // always appear together.
                badges.Children.Add(CreateBadge("Rechazada", "IsRejected", "danger"));
                badges.Children.Add(CreateBadge("Facturado", "IsInvoiced", "ink"));

                var amount = new TextBlock
                {
                    FontSize = 17.0,
                    VerticalAlignment = VerticalAlignment.Center
                };
                // FontSize 17 is a local value, so it outranks any size the "amount" style class
                // sets.
                Grid.SetColumn(amount, 2);
                amount.Classes.Add("amount");
                amount.Bind(TextBlock.TextProperty, new Binding("TotalText"));
                grid.Children.Add(amount);

                return row;
            }

            /// <summary>
            /// Badges without extraClass carry only the "badge" class and its default look.
            /// </summary>
            private static Border CreateBadge(string text, string visibilityPath, string? extraClass = null)
            {
                var badge = new Border();
                badge.Classes.Add("badge");
                if (extraClass != null)
                {
                    badge.Classes.Add(extraClass);
                }
                // The badge stays in the visual tree; only visibility follows the flag named by
                // visibilityPath.
                badge.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));
                badge.Child = new TextBlock { Text = text };
                return badge;
            }
        }
    }
}
