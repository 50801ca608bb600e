/*
 * Builds, in code, the controls for one category entry in the sale view and a panel that lays out
 * sibling categories. The category button is a horizontal stack of a thumbnail cell and a name
 * label. Every visible value, style class and command is bound by property name to the button's
 * data context. Nothing is shown until a data context with members such as IsSelected,
 * SelectCommand, Name and the thumbnail flags is supplied.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using ElbeVio.Pos.App.Controls;
using System;

namespace ElbeVio.Pos.App.Views
{
    public partial class SaleView : UserControl
    {
        private partial class ItemBuilders
        {
            public static object BuildCategoryButton(IServiceProvider serviceProvider)
            {
                // A new button and subtree are created on each call. The bindings resolve against
                // whatever data context the button receives or inherits.
                var button = new Button();
                // The "category" style class lets theme styles target these buttons apart from
                // other buttons.
                button.Classes.Add("category");
                // Adds or removes the "selected" style class as IsSelected changes, so the
                // highlight comes from styles and not from code.
                button.BindClass("selected", new Binding("IsSelected"), null);
                button.Bind(Button.CommandProperty, new Binding("SelectCommand"));
                // The full name goes in the tooltip because the label added below cuts long names
                // at 180 pixels.
                button.Bind(ToolTip.TipProperty, new Binding("Name"));

                var content = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 10.0
                };
                button.Content = content;

                // The thumbnails share this plain Panel and so overlap in one cell. Only one
                // should be visible at a time, which depends on the flags IsAll, IsOffers,
                // IsTopSellers, ShowInitial and HasThumbnail being mutually exclusive.
                var thumbPanel = new Panel
                {
                    VerticalAlignment = VerticalAlignment.Center
                };
                // Added first, so the thumbnail sits to the left of the name.
                content.Children.Add(thumbPanel);

                var allThumb = new Border();
                allThumb.Classes.Add("categoryThumb");
                // The grid, percent and trend thumbnails all use the "all" class, so they share
                // one look. They differ only in their icon resource and the flag that shows them.
                allThumb.Classes.Add("all");
                allThumb.Bind(Visual.IsVisibleProperty, new Binding("IsAll"));
                var allIcon = new StrokeIcon
                {
                    Size = 18.0,
                    StrokeThickness = 1.9,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
                // The icon geometry is looked up as the "IconGrid" resource and updates if that
                // resource changes. It can only resolve once the icon sits where the resource is
                // in reach.
                allIcon.Bind(StrokeIcon.DataProperty, allIcon.GetResourceObservable("IconGrid"));
                allThumb.Child = allIcon;
                thumbPanel.Children.Add(allThumb);

                var discountThumb = new Border();
                discountThumb.Classes.Add("categoryThumb");
                discountThumb.Classes.Add("all");
                discountThumb.Bind(Visual.IsVisibleProperty, new Binding("IsOffers"));
                var discountIcon = new StrokeIcon
                {
                    Size = 18.0,
                    StrokeThickness = 1.9,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
                discountIcon.Bind(StrokeIcon.DataProperty, discountIcon.GetResourceObservable("IconPercent"));
                discountThumb.Child = discountIcon;
                thumbPanel.Children.Add(discountThumb);

                var topSellersThumb = new Border();
                topSellersThumb.Classes.Add("categoryThumb");
                topSellersThumb.Classes.Add("all");
                topSellersThumb.Bind(Visual.IsVisibleProperty, new Binding("IsTopSellers"));
                var topSellersIcon = new StrokeIcon
                {
                    Size = 18.0,
                    StrokeThickness = 1.9,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
                topSellersIcon.Bind(StrokeIcon.DataProperty, topSellersIcon.GetResourceObservable("IconTrend"));
                topSellersThumb.Child = topSellersIcon;
                thumbPanel.Children.Add(topSellersThumb);

                var initialsThumb = new Border();
                initialsThumb.Classes.Add("categoryThumb");
                // Ordinary categories without a picture show a tile coloured by ColorBrush, with
                // the Initial text centred on it.
                initialsThumb.Bind(Border.BackgroundProperty, new Binding("ColorBrush"));
                initialsThumb.Bind(Visual.IsVisibleProperty, new Binding("ShowInitial"));
                var initialsText = new TextBlock
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
                initialsText.Bind(TextBlock.TextProperty, new Binding("Initial"));
                initialsThumb.Child = initialsText;
                thumbPanel.Children.Add(initialsThumb);

                var imageThumb = new Border();
                imageThumb.Classes.Add("categoryThumb");
                // SoftBrush is the background behind the image, which shows wherever the image
                // does not paint.
                imageThumb.Bind(Border.BackgroundProperty, new Binding("SoftBrush"));
                imageThumb.Bind(Visual.IsVisibleProperty, new Binding("HasThumbnail"));
                // UniformToFill scales the image to cover the whole cell and crops any overflow.
                // Images of any aspect ratio therefore fill the same square.
                var image = new Image
                {
                    Stretch = Stretch.UniformToFill
                };
                image.Bind(Image.SourceProperty, new Binding("Thumbnail"));
                imageThumb.Child = image;
                thumbPanel.Children.Add(imageThumb);

                // Names wider than 180 pixels are trimmed with an ellipsis; the tooltip still
                // holds the full text.
                var nameText = new TextBlock
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    MaxWidth = 180.0,
                    TextTrimming = TextTrimming.CharacterEllipsis
                };
                nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
                content.Children.Add(nameText);

                return button;
            }

            public static object BuildSiblingCategoriesPanel(IServiceProvider serviceProvider)
            {
                var panel = new StackPanel();
                // Orientation and spacing are set at Template priority rather than as local
                // values, so a local value set later overrides them.
                panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
                panel.SetValue(StackPanel.SpacingProperty, 6.0, BindingPriority.Template);
                // The panel is returned with no children.
                return panel;
            }
        }
    }
}
