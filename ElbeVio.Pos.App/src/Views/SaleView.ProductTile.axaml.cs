/*
 * Builds, in code, the visual tree for one product tile: a Button whose content panel overlays a
 * picture layout, a compact text-only layout and a ticket-quantity counter. The bound IsTextOnly
 * flag and its negation choose which layout shows. Every changing value comes from bindings with
 * relative paths, so the tile reads its data from the DataContext it is given. Pressing the tile
 * runs the bound AddCommand. Controls registered by name live in a new NameScope attached to each
 * tile, so many tiles can reuse the same names without clashing. Style classes such as "off" and
 * "inTicket" follow bound flags, leaving the look to styles.
 */
namespace ElbeVio.Pos.App.Views;

using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using ElbeVio.Pos.App.Controls;
using ElbeVio.Pos.App.ViewModels;


public partial class SaleView : UserControl
{
    private partial class ItemBuilders
    {
        /// <summary>
        /// Each call builds a fresh set of controls and a fresh scope and returns the Button typed
        /// as object, so no control is shared between tiles.
        /// </summary>
        public static object BuildProductTile(IServiceProvider param)
        {
            // A separate scope per tile keeps names like "ProductTile" or "TicketCount" unique
            // within it, since one shared scope could not register the same name for many
            // elements.
            var scope = new NameScope();

            var tile = new Button();
            NameScope.SetNameScope(tile, scope);
            tile.Classes.Add("product");
            // BindClass adds the "off" class while IsOff is true and removes it when false, and
            // does the same for "inTicket" with IsInTicket, so styles can react to both states.
            tile.BindClass("off", new Binding("IsOff"), null);
            tile.BindClass("inTicket", new Binding("IsInTicket"), null);
            // The whole tile is the command source, so a press anywhere on it, in either layout,
            // invokes AddCommand from the item's DataContext.
            tile.Bind(Button.CommandProperty, new Binding("AddCommand"));
            tile.Name = "ProductTile";
            scope.Register("ProductTile", tile);

            // A Panel puts all its children in one cell, so both layouts and the counter are drawn
            // over each other, with later children on top.
            var root = new Panel();
            tile.Content = root;

            // Picture layout
            var imageLayout = new Grid { RowDefinitions = new RowDefinitions("*,Auto") };
            // The "!" prefix negates the bound value, so this layout shows exactly when the
            // compact one, bound to IsTextOnly, is hidden.
            imageLayout.Bind(Visual.IsVisibleProperty, new Binding("!IsTextOnly"));
            root.Children.Add(imageLayout);

            var imageFrame = new Border();
            imageFrame.Classes.Add("tileImage");
            imageFrame.Bind(Border.BackgroundProperty, new Binding("SoftBrush"));
            imageLayout.Children.Add(imageFrame);

            // Children of this panel overlap in order: placeholder mark and initials, then the
            // image, then the veil, then the badges, each drawn over the earlier ones.
            var imagePanel = new Panel();
            imageFrame.Child = imagePanel;

            var mark = new Ellipse();
            mark.Classes.Add("tileMark");
            mark.Bind(Shape.FillProperty, new Binding("ColorBrush"));
            // The coloured mark and the initials share ShowPlaceholder, so they appear and
            // disappear together.
            mark.Bind(Visual.IsVisibleProperty, new Binding("ShowPlaceholder"));
            imagePanel.Children.Add(mark);

            var initials = new TextBlock();
            initials.Classes.Add("tileInitials");
            initials.Bind(TextBlock.ForegroundProperty, new Binding("InitialsBrush"));
            initials.Bind(TextBlock.TextProperty, new Binding("Initials"));
            initials.Bind(Visual.IsVisibleProperty, new Binding("ShowPlaceholder"));
            imagePanel.Children.Add(initials);

            var productImage = new Image();
            productImage.Bind(Image.SourceProperty, new Binding("Thumbnail"));
            // UniformToFill keeps the image's aspect ratio and crops whatever overflows, so the
            // frame is filled without distortion.
            productImage.Stretch = Stretch.UniformToFill;
            productImage.Bind(Visual.IsVisibleProperty, new Binding("HasThumbnail"));
            productImage.Name = "ProductImage";
            scope.Register("ProductImage", productImage);
            imagePanel.Children.Add(productImage);

            // Added after the image, the veil covers it whenever IsOff is true.
            var veil = new Border();
            veil.Classes.Add("tileVeil");
            veil.Bind(Visual.IsVisibleProperty, new Binding("IsOff"));
            imagePanel.Children.Add(veil);

            // A horizontal stack at the top left; hidden badges take no space, so the visible ones
            // pack to the left in order state, offer, menu.
            var badges = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
                Margin = new Thickness(8, 8, 8, 8),
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Left,
            };
            imagePanel.Children.Add(badges);

            // Both this badge and the footer state text show StateText under the same
            // IsOff flag, so an unavailable tile shows its state twice in the picture
            // layout.
            var stateBadge = new Border();
            stateBadge.Classes.Add("badge");
            stateBadge.Classes.Add("ink");
            stateBadge.Bind(Visual.IsVisibleProperty, new Binding("IsOff"));
            var tileState = new TextBlock();
            tileState.Bind(TextBlock.TextProperty, new Binding("StateText"));
            tileState.Name = "TileState";
            scope.Register("TileState", tileState);
            stateBadge.Child = tileState;
            badges.Children.Add(stateBadge);

            var offerBadge = new Border();
            offerBadge.Classes.Add("badge");
            offerBadge.Classes.Add("brand");
            offerBadge.Bind(Visual.IsVisibleProperty, new Binding("ShowOfferBadge"));
            offerBadge.Child = new TextBlock { Text = "Oferta" };
            badges.Children.Add(offerBadge);

            var menuBadge = new Border();
            menuBadge.Classes.Add("badge");
            menuBadge.Classes.Add("surface");
            menuBadge.Bind(Visual.IsVisibleProperty, new Binding("ShowComboBadge"));
            menuBadge.Child = new TextBlock { Text = "Menú" };
            badges.Children.Add(menuBadge);

            // This badge goes straight into the image panel, not the top stack, so its own bottom
            // alignment places it at the lower left corner.
            var stockBadge = new Border
            {
                Margin = new Thickness(8, 8, 8, 8),
                VerticalAlignment = VerticalAlignment.Bottom,
                HorizontalAlignment = HorizontalAlignment.Left,
            };
            stockBadge.Classes.Add("badge");
            stockBadge.Classes.Add("warn");
            stockBadge.Bind(Visual.IsVisibleProperty, new Binding("IsStockLow"));
            var tileStock = new TextBlock();
            tileStock.Bind(TextBlock.TextProperty, new Binding("StockText"));
            tileStock.Name = "TileStock";
            scope.Register("TileStock", tileStock);
            stockBadge.Child = tileStock;
            imagePanel.Children.Add(stockBadge);

            var tileText = new StackPanel();
            // Row 1 of the "*,Auto" grid takes the text's natural height and the picture frame
            // takes what remains.
            Grid.SetRow(tileText, 1);
            tileText.Classes.Add("tileText");
            imageLayout.Children.Add(tileText);

            var name = new TextBlock();
            name.Classes.Add("tileName");
            name.Bind(TextBlock.TextProperty, new Binding("Name"));
            tileText.Children.Add(name);

            var footer = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), ColumnSpacing = 6 };
            tileText.Children.Add(footer);

            // Prices bind to !IsOff and the state text in the same column binds to IsOff, so only
            // one of them shows at a time.
            var prices = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
            prices.Bind(Visual.IsVisibleProperty, new Binding("!IsOff"));
            footer.Children.Add(prices);

            var price = new TextBlock();
            price.Classes.Add("tilePrice");
            price.Classes.Add("amount");
            price.Bind(TextBlock.TextProperty, new Binding("PriceText"));
            prices.Children.Add(price);

            var wasPrice = new TextBlock();
            wasPrice.Classes.Add("tileWas");
            wasPrice.Bind(TextBlock.TextProperty, new Binding("OriginalPriceText"));
            // The original price shows only when HasOriginalPrice is true, next to the current
            // price.
            wasPrice.Bind(Visual.IsVisibleProperty, new Binding("HasOriginalPrice"));
            prices.Children.Add(wasPrice);

            var state = new TextBlock();
            state.Classes.Add("tileState");
            state.Bind(TextBlock.TextProperty, new Binding("StateText"));
            state.Bind(Visual.IsVisibleProperty, new Binding("IsOff"));
            footer.Children.Add(state);

            var optionsIcon = new StrokeIcon();
            Grid.SetColumn(optionsIcon, 1);
            optionsIcon.Classes.Add("muted");
            // GetResourceObservable looks up the "IconOptions" resource from the tile's position
            // in the tree and feeds any later change of that resource into DataProperty.
            optionsIcon.Bind(StrokeIcon.DataProperty, optionsIcon.GetResourceObservable("IconOptions"));
            optionsIcon.Size = 16;
            optionsIcon.VerticalAlignment = VerticalAlignment.Center;
            optionsIcon.Bind(Visual.IsVisibleProperty, new Binding("ShowOptionsHint"));
            // The icon is shown only when ShowOptionsHint is true, and the tooltip labels it for
            // the user.
            ToolTip.SetTip(optionsIcon, "Con opciones");
            footer.Children.Add(optionsIcon);

            // Compact layout
            var compactLayout = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
            compactLayout.Bind(Visual.IsVisibleProperty, new Binding("IsTextOnly"));
            root.Children.Add(compactLayout);

            var stripe = new Border();
            stripe.Classes.Add("tileStripe");
            stripe.Bind(Border.BackgroundProperty, new Binding("ColorBrush"));
            compactLayout.Children.Add(stripe);

            var compactBody = new Grid
            {
                RowDefinitions = new RowDefinitions("*,Auto"),
                Margin = new Thickness(10, 10, 12, 10),
            };
            Grid.SetColumn(compactBody, 1);
            compactLayout.Children.Add(compactBody);

            var compactName = new TextBlock();
            compactName.Classes.Add("tileName");
            compactName.Bind(TextBlock.TextProperty, new Binding("Name"));
            compactName.Margin = new Thickness(0, 0, 26, 0);
            compactBody.Children.Add(compactName);

            var compactFooter = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), ColumnSpacing = 6 };
            Grid.SetRow(compactFooter, 1);
            compactBody.Children.Add(compactFooter);

            var compactState = new TextBlock();
            compactState.Classes.Add("tileState");
            // Unlike the picture layout, the compact state text is always visible and shows
            // HintText, taking the "brand" class while HintIsBrand is true.
            compactState.BindClass("brand", new Binding("HintIsBrand"), null);
            compactState.Bind(TextBlock.TextProperty, new Binding("HintText"));
            compactFooter.Children.Add(compactState);

            var compactPrice = new TextBlock();
            Grid.SetColumn(compactPrice, 1);
            compactPrice.Classes.Add("tilePrice");
            compactPrice.Classes.Add("amount");
            compactPrice.Bind(TextBlock.TextProperty, new Binding("PriceText"));
            // The compact price hides while IsOff, leaving the footer to the hint text alone.
            compactPrice.Bind(Visual.IsVisibleProperty, new Binding("!IsOff"));
            compactFooter.Children.Add(compactPrice);

            // Quantity already on the ticket
            var ticketCount = new Border { Margin = new Thickness(0, 10, 10, 0) };
            ticketCount.Classes.Add("tileCount");
            ticketCount.Bind(Visual.IsVisibleProperty, new Binding("IsInTicket"));
            ticketCount.Name = "TicketCount";
            scope.Register("TicketCount", ticketCount);
            var ticketQuantity = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };
            ticketQuantity.Bind(TextBlock.TextProperty, new Binding("QuantityInTicketText"));
            ticketCount.Child = ticketQuantity;
            root.Children.Add(ticketCount);

            // The Button is the root of the tree, carrying the name scope and the command.
            return tile;
        }
    }
}
