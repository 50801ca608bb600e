/*
 * Builds in code the visual tree of one category tile for the sale view and returns its root
 * button. Every binding uses a relative path, so its values come from whatever DataContext the
 * tile inherits. The tile stacks layers in one Panel: a photo with a scrim, a coloured monogram, a
 * brand-coloured offers layer and a deep-coloured top-sellers layer, each shown or hidden by its
 * own bound flag. The name and count text and an open-ticket badge sit on top. Named parts are
 * registered in a fresh NameScope owned by the button, and style classes on the face and text
 * follow IsOffers and IsTopSellers.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using ElbeVio.Pos.App.Controls;

namespace ElbeVio.Pos.App.Views;

public partial class SaleView : UserControl
{
    private partial class ItemBuilders
    {
        /// <summary>
        /// Each call creates a separate tree with its own name scope, so the same names such as
        /// CategoryTile can repeat across many tiles without clashing.
        /// </summary>
        public static object BuildCategoryTile(global::System.IServiceProvider serviceProvider)
        {
            var nameScope = new NameScope();

            var categoryTile = new Button { Name = "CategoryTile" };
            // The scope is attached to the button so the Register calls below resolve names within
            // this tile only.
            NameScope.SetNameScope(categoryTile, nameScope);
            categoryTile.Classes.Add("categoryTile");
            // Tapping the tile runs SelectCommand from the data context, and hovering shows the
            // category Name as a tooltip.
            categoryTile.Bind(Button.CommandProperty, new Binding("SelectCommand"));
            categoryTile.Bind(ToolTip.TipProperty, new Binding("Name"));
            nameScope.Register("CategoryTile", categoryTile);

            // The "deep" class on the face follows IsTopSellers, so face styles can match the deep
            // layer shown below.
            var face = new Border();
            face.Classes.Add("categoryTileFace");
            face.BindClass("deep", new Binding("IsTopSellers"), null);
            categoryTile.Content = face;

            // A Panel draws all children in the same area, with later children drawn above earlier
            // ones. The order of the Add calls below therefore sets the stacking: photo, monogram,
            // brand, deep, text, then badge.
            var layers = new Panel();
            face.Child = layers;

            // Photo layer with a scrim over it.
            var photoLayer = new Panel();
            photoLayer.Bind(Visual.IsVisibleProperty, new Binding("ShowTileImage"));
            layers.Children.Add(photoLayer);

            var categoryTileImage = new Image
            {
                Name = "CategoryTileImage",
                Stretch = Stretch.UniformToFill
            };
            categoryTileImage.Bind(Image.SourceProperty, new Binding("Thumbnail"));
            nameScope.Register("CategoryTileImage", categoryTileImage);
            photoLayer.Children.Add(categoryTileImage);

            var scrim = new Border();
            // The scrim brush is looked up by resource key from this control's place in the tree
            // and follows later changes to that resource.
            scrim.Bind(Border.BackgroundProperty, scrim.GetResourceObservable("CategoryTileScrimBrush"));
            photoLayer.Children.Add(scrim);

            // Monogram layer shown when there is no photo.
            var monogramLayer = new Panel();
            // The monogram background comes from the bound TileBrush, not from a resource, so each
            // category can have its own colour.
            monogramLayer.Bind(Panel.BackgroundProperty, new Binding("TileBrush"));
            monogramLayer.Bind(Visual.IsVisibleProperty, new Binding("ShowTileColor"));
            layers.Children.Add(monogramLayer);

            var monogram = new TextBlock();
            monogram.Classes.Add("categoryMonogram");
            monogram.Bind(TextBlock.TextProperty, new Binding("Initial"));
            monogramLayer.Children.Add(monogram);

            // Brand-coloured layer with the percent icon.
            var brandLayer = new Panel();
            brandLayer.Bind(Panel.BackgroundProperty, brandLayer.GetResourceObservable("BrandBrush"));
            // The offers tile shows the brand layer over any photo or monogram layer that is also
            // visible.
            brandLayer.Bind(Visual.IsVisibleProperty, new Binding("IsOffers"));
            // Added after the monogram layer, so it is drawn above it when both are visible.
            layers.Children.Add(brandLayer);

            var brandIconHost = new Border();
            brandIconHost.Classes.Add("categoryTileIcon");
            brandLayer.Children.Add(brandIconHost);

            var percentIcon = new StrokeIcon
            {
                Size = 28,
                StrokeThickness = 2,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            percentIcon.Bind(StrokeIcon.DataProperty, percentIcon.GetResourceObservable("IconPercent"));
            percentIcon.Bind(StrokeIcon.ForegroundProperty, percentIcon.GetResourceObservable("OnBrandBrush"));
            brandIconHost.Child = percentIcon;

            // Deep-coloured layer with the trend icon.
            var deepLayer = new Panel();
            deepLayer.Bind(Panel.BackgroundProperty, deepLayer.GetResourceObservable("DeepBrush"));
            // Added after the brand layer, so if IsOffers and IsTopSellers are both true, this
            // deep layer covers the brand layer.
            deepLayer.Bind(Visual.IsVisibleProperty, new Binding("IsTopSellers"));
            layers.Children.Add(deepLayer);

            var deepIconHost = new Border();
            deepIconHost.Classes.Add("categoryTileIcon");
            deepLayer.Children.Add(deepIconHost);

            var trendIcon = new StrokeIcon
            {
                Size = 28,
                StrokeThickness = 2,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            trendIcon.Bind(StrokeIcon.DataProperty, trendIcon.GetResourceObservable("IconTrend"));
            // The percent icon uses OnBrandBrush on a brand background, while this trend icon uses
            // BrandBrush on the deep background.
            trendIcon.Bind(StrokeIcon.ForegroundProperty, trendIcon.GetResourceObservable("BrandBrush"));
            deepIconHost.Child = trendIcon;

            // Name and product count.
            var text = new StackPanel();
            text.Classes.Add("categoryTileText");
            // The text is added after all coloured layers so it stays on top, and these classes
            // let styles change its look on the brand or deep background.
            text.BindClass("onBrand", new Binding("IsOffers"), null);
            text.BindClass("onDeep", new Binding("IsTopSellers"), null);
            layers.Children.Add(text);

            var categoryTileName = new TextBlock { Name = "CategoryTileName" };
            categoryTileName.Classes.Add("categoryTileName");
            categoryTileName.Bind(TextBlock.TextProperty, new Binding("Name"));
            nameScope.Register("CategoryTileName", categoryTileName);
            text.Children.Add(categoryTileName);

            var categoryTileCount = new TextBlock { Name = "CategoryTileCount" };
            categoryTileCount.Classes.Add("categoryTileCount");
            categoryTileCount.Bind(TextBlock.TextProperty, new Binding("ProductCountText"));
            nameScope.Register("CategoryTileCount", categoryTileCount);
            text.Children.Add(categoryTileCount);

            // Open ticket count badge.
            var categoryTicketCount = new Border
            {
                Name = "CategoryTicketCount",
                Margin = new Thickness(0, 12, 12, 0)
            };
            categoryTicketCount.Classes.Add("tileCount");
            // The badge appears only while IsInTicket is true and shows QuantityInTicketText.
            categoryTicketCount.Bind(Visual.IsVisibleProperty, new Binding("IsInTicket"));
            nameScope.Register("CategoryTicketCount", categoryTicketCount);
            layers.Children.Add(categoryTicketCount);

            var ticketCountText = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            ticketCountText.Bind(TextBlock.TextProperty, new Binding("QuantityInTicketText"));
            categoryTicketCount.Child = ticketCountText;

            // The caller receives the button as object, with the whole tree below it.
            return categoryTile;
        }
    }
}
