/*
 * Builds an order column's visual tree in code and returns its root Border. The header holds a
 * status dot, the title, the count and a pager strip with previous and next buttons around the
 * page text. The body row stacks an empty-state message over a host panel that holds the order
 * cards. Every binding is relative, so it resolves against the DataContext the column inherits,
 * and the pager parts all read from its Pager object. The card panel and each card are produced
 * through templates, and the named controls are registered in a scope that belongs to this column
 * alone.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using ElbeVio.Pos.App.Controls;
using ElbeVio.Pos.App.ViewModels;

namespace ElbeVio.Pos.App.Views;

public partial class ServerOrdersView : UserControl
{
    private partial class OrderColumnBuilder
    {
        /// <summary>
        /// Builds one order column and returns its root Border; the bindings resolve against the
        /// column's DataContext, which must expose Title, Count, IsEmpty, IsNew, IsPreparing,
        /// IsReady and Pager.
        /// </summary>
        public static object BuildOrderColumn(IServiceProvider serviceProvider)
        {
            // One scope per built column, so several columns can each register the same control
            // names below without clashing.
            var nameScope = new NameScope();

            var column = new Border();
            // Attaching the scope to the root makes name lookups made through this column resolve
            // against its own registrations.
            NameScope.SetNameScope(column, nameScope);
            column.Classes.Add("column");

            // Row 0 sizes to the header; row 1 takes the remaining height and is shared by the
            // empty message and the card host.
            var layout = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,*"),
                RowSpacing = 8
            };
            column.Child = layout;

            // The title sits in the star column, so it absorbs any shortage of width and trims
            // with an ellipsis while the dot, count and pager keep their natural size.
            var header = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto"),
                ColumnSpacing = 8,
                Margin = new Thickness(4, 0, 4, 0)
            };
            // The value is read once from the application resources at build time, as a static
            // lookup, so later changes to ControlHeight do not reach this header.
            header.SetValue(Layoutable.MinHeightProperty, FindResource(serviceProvider, "ControlHeight"));
            layout.Children.Add(header);

            var dot = new Ellipse
            {
                VerticalAlignment = VerticalAlignment.Center
            };
            dot.Classes.Add("dot");
            // Each class follows only its own flag, so the dot carries a single state class only
            // if at most one of IsNew, IsPreparing and IsReady is true.
            dot.BindClass("brand", new Binding("IsNew"), null);
            dot.BindClass("ink", new Binding("IsPreparing"), null);
            dot.BindClass("muted", new Binding("IsReady"), null);
            header.Children.Add(dot);

            var title = new TextBlock
            {
                FontWeight = FontWeight.Bold,
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            Grid.SetColumn(title, 1);
            title.SetValue(TextBlock.FontSizeProperty, FindResource(serviceProvider, "FontSizeBody"));
            title.Bind(TextBlock.TextProperty, new Binding("Title"));
            header.Children.Add(title);

            var count = new TextBlock
            {
                FontSize = 14,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(count, 2);
            count.Classes.Add("muted");
            count.Bind(TextBlock.TextProperty, new Binding("Count"));
            header.Children.Add(count);

            var pager = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 2,
                VerticalAlignment = VerticalAlignment.Center,
                Name = "OrderColumnPager"
            };
            Grid.SetColumn(pager, 3);
            // The whole strip, with both arrows and the page text, is hidden whenever
            // Pager.HasPages is false.
            pager.Bind(Visual.IsVisibleProperty, new Binding("Pager.HasPages"));
            // Setting Name does not add a control built in code to a scope; this Register call is
            // what makes it findable, under the same name.
            nameScope.Register("OrderColumnPager", pager);
            header.Children.Add(pager);

            var previous = new Button
            {
                Name = "OrderColumnPrevious",
                Content = CreateChevron(serviceProvider, "IconChevronLeft")
            };
            previous.Classes.Add("pagerArrow");
            previous.Classes.Add("compact");
            // The button's enabled state follows the bound command's CanExecute, so the pager
            // decides when paging back is possible.
            previous.Bind(Button.CommandProperty, new Binding("Pager.PreviousPageCommand"));
            ToolTip.SetTip(previous, "Página anterior");
            nameScope.Register("OrderColumnPrevious", previous);
            pager.Children.Add(previous);

            // With a minimum width of 40, page texts shorter than that keep the same width, so the
            // next arrow stays in place.
            var pageText = new TextBlock
            {
                MinWidth = 40,
                Name = "OrderColumnPageText"
            };
            pageText.Classes.Add("pagerText");
            pageText.Classes.Add("amount");
            pageText.Classes.Add("small");
            pageText.Bind(TextBlock.TextProperty, new Binding("Pager.PageText"));
            nameScope.Register("OrderColumnPageText", pageText);
            pager.Children.Add(pageText);

            var next = new Button
            {
                Name = "OrderColumnNext",
                Content = CreateChevron(serviceProvider, "IconChevronRight")
            };
            next.Classes.Add("pagerArrow");
            next.Classes.Add("compact");
            next.Bind(Button.CommandProperty, new Binding("Pager.NextPageCommand"));
            ToolTip.SetTip(next, "Página siguiente");
            nameScope.Register("OrderColumnNext", next);
            pager.Children.Add(next);

            var empty = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 16, 0, 16),
                Text = "Sin pedidos"
            };
            Grid.SetRow(empty, 1);
            empty.Classes.Add("subtle");
            empty.Classes.Add("small");
            // Both this message and the host occupy row 1, and only the message is toggled, so the
            // host keeps its place when the column is empty.
            empty.Bind(Visual.IsVisibleProperty, new Binding("IsEmpty"));
            layout.Children.Add(empty);

            var host = new Panel
            {
                Name = "OrderColumnHost"
            };
            Grid.SetRow(host, 1);
            // The host gets the same Pager object as the card panel and the page controls, so all
            // of them work with one paging state.
            host.Bind(FitViewport.PagerProperty, new Binding("Pager"));
            nameScope.Register("OrderColumnHost", host);
            layout.Children.Add(host);

            // Both factories ignore their arguments, so each card receives its order only through
            // the DataContext that the ItemsControl gives to every item container.
            var cards = new ItemsControl
            {
                VerticalAlignment = VerticalAlignment.Top,
                Name = "OrderCards",
                ItemsPanel = new FuncTemplate<Panel?>(() => (Panel?)BuildCardsPanel(serviceProvider)),
                ItemTemplate = new FuncDataTemplate<ServerOrderRowViewModel>((_, _) => (Control)BuildCard(serviceProvider))
            };
            // The cards show Pager.Items, the pager's items, and not a collection on the column
            // itself.
            cards.Bind(ItemsControl.ItemsSourceProperty, new Binding("Pager.Items"));
            nameScope.Register("OrderCards", cards);
            host.Children.Add(cards);

            return column;
        }

        private static StrokeIcon CreateChevron(IServiceProvider serviceProvider, string resourceKey)
        {
            // The icon is 18 units with a 2.2 stroke and is centred in its button; its geometry
            // comes from the resource key passed in.
            var icon = new StrokeIcon
            {
                Size = 18,
                StrokeThickness = 2.2,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            icon.SetValue(StrokeIcon.DataProperty, FindResource(serviceProvider, resourceKey));
            return icon;
        }

        private static object? FindResource(IServiceProvider serviceProvider, string key)
        {
            // The column is built in code, outside any markup scope, so the application's
            // resources are where a StaticResource would be found.
            return Application.Current!.FindResource(key);
        }

        /// <summary>The cards of one page, laid out by the column's pager.</summary>
        private static object BuildCardsPanel(IServiceProvider serviceProvider)
        {
            // A transparent brush, unlike no background, makes the empty parts of the panel
            // receive pointer input.
            var grid = new FitGrid { Background = Brushes.Transparent };
            // This binding resolves through the DataContext the panel inherits from the
            // ItemsControl, which is the column's own.
            grid.Bind(FitGrid.PagerProperty, new Binding("Pager"));
            return grid;
        }

        /// <summary>One order card, with its own name scope.</summary>
        private static object BuildCard(IServiceProvider serviceProvider) => BuildOrderCard(new NameScope());
    }
}
