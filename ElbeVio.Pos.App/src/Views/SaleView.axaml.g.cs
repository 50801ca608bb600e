using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
namespace ElbeVio.Pos.App.Views
{
    public partial class SaleView : UserControl
    {
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal Grid SaleRoot;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal Grid ProductsArea;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal TextBox SearchBox;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal Button KeyboardButton;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal Button ParkedButton;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal TextBlock ParkedLabel;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal TextBlock ParkedCount;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal Button LowStockButton;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal Border LowStockBadge;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal TextBlock LowStockCount;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal ElbeVio.Pos.App.Controls.ScrollStrip CategoriesScroll;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal ItemsControl CategoriesList;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal StackPanel CategoryNav;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal StackPanel CategoryHomeHeader;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal TextBlock CategoryCountText;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal Grid CategoryHeader;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal Button CatalogBackButton;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal ContentControl CategoryHeaderThumb;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal TextBlock CategoryHeaderName;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal Grid CategorySearchHeader;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal Button CatalogSearchBackButton;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal TextBlock SearchResultsText;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal ElbeVio.Pos.App.Controls.ScrollStrip SiblingCategoriesScroll;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal ItemsControl SiblingCategoriesList;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal Button CatalogAgeButton;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal TextBlock CatalogAgeText;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal Border CatalogStaleBanner;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal Button StaleRefreshButton;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal Grid CatalogArea;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal Image Watermark;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal Image WatermarkDark;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal Border SearchKeyboardPanel;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal TextBlock SearchHint;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal ElbeVio.Pos.App.Controls.QwertyKeyboard SearchKeyboard;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal Panel CatalogLevelHost;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal Panel CategoryTilesHost;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal ItemsControl CategoryTilesList;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal ElbeVio.Pos.App.Controls.PagerBar CategoryTilesPager;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal Panel ProductsHost;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal ItemsControl ProductsList;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal ElbeVio.Pos.App.Controls.PagerBar ProductsPager;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal Border OrdersPanel;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal TextBlock OrdersPanelTitle;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal Button OrdersPanelBoardButton;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal Panel PanelOrdersHost;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal ItemsControl PanelOrdersList;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal ElbeVio.Pos.App.Controls.PagerBar PanelOrdersPager;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal Border TicketPanel;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal TextBlock DestinationTitle;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal Button TicketOptionsButton;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal Button TableAccessButton;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal TextBlock TableButtonText;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal Button ParkButton;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal Button CustomerButton;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal Border CustomerCard;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal TextBlock CustomerCardTitle;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal TextBlock CustomerCardDetail;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal Button EditCustomerButton;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal Border SaleBanner;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal TextBlock BannerText;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal TextBlock KitchenNotice;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal Button ReprintButton;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal Button RecoverParkedLink;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal ScrollViewer LinesScroll;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal ItemsControl CartRounds;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal TextBlock KitchenHint;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal TextBlock TotalText;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal Button KitchenButton;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal Button ChargeButton;
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        internal Button ChargeOnlyButton;
        public static TimeSpan LevelTransition { get; set; } = TimeSpan.FromMilliseconds(160.0);

        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
        [ExcludeFromCodeCoverage]
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
                AvaloniaXamlLoader.Load(this);
            var nameScope = this.FindNameScope();
            SaleRoot = nameScope?.Find<Grid>("SaleRoot");
            ProductsArea = nameScope?.Find<Grid>("ProductsArea");
            SearchBox = nameScope?.Find<TextBox>("SearchBox");
            KeyboardButton = nameScope?.Find<Button>("KeyboardButton");
            ParkedButton = nameScope?.Find<Button>("ParkedButton");
            ParkedLabel = nameScope?.Find<TextBlock>("ParkedLabel");
            ParkedCount = nameScope?.Find<TextBlock>("ParkedCount");
            LowStockButton = nameScope?.Find<Button>("LowStockButton");
            LowStockBadge = nameScope?.Find<Border>("LowStockBadge");
            LowStockCount = nameScope?.Find<TextBlock>("LowStockCount");
            CategoriesScroll = nameScope?.Find<ElbeVio.Pos.App.Controls.ScrollStrip>("CategoriesScroll");
            CategoriesList = nameScope?.Find<ItemsControl>("CategoriesList");
            CategoryNav = nameScope?.Find<StackPanel>("CategoryNav");
            CategoryHomeHeader = nameScope?.Find<StackPanel>("CategoryHomeHeader");
            CategoryCountText = nameScope?.Find<TextBlock>("CategoryCountText");
            CategoryHeader = nameScope?.Find<Grid>("CategoryHeader");
            CatalogBackButton = nameScope?.Find<Button>("CatalogBackButton");
            CategoryHeaderThumb = nameScope?.Find<ContentControl>("CategoryHeaderThumb");
            CategoryHeaderName = nameScope?.Find<TextBlock>("CategoryHeaderName");
            CategorySearchHeader = nameScope?.Find<Grid>("CategorySearchHeader");
            CatalogSearchBackButton = nameScope?.Find<Button>("CatalogSearchBackButton");
            SearchResultsText = nameScope?.Find<TextBlock>("SearchResultsText");
            SiblingCategoriesScroll = nameScope?.Find<ElbeVio.Pos.App.Controls.ScrollStrip>("SiblingCategoriesScroll");
            SiblingCategoriesList = nameScope?.Find<ItemsControl>("SiblingCategoriesList");
            CatalogAgeButton = nameScope?.Find<Button>("CatalogAgeButton");
            CatalogAgeText = nameScope?.Find<TextBlock>("CatalogAgeText");
            CatalogStaleBanner = nameScope?.Find<Border>("CatalogStaleBanner");
            StaleRefreshButton = nameScope?.Find<Button>("StaleRefreshButton");
            CatalogArea = nameScope?.Find<Grid>("CatalogArea");
            Watermark = nameScope?.Find<Image>("Watermark");
            WatermarkDark = nameScope?.Find<Image>("WatermarkDark");
            SearchKeyboardPanel = nameScope?.Find<Border>("SearchKeyboardPanel");
            SearchHint = nameScope?.Find<TextBlock>("SearchHint");
            SearchKeyboard = nameScope?.Find<ElbeVio.Pos.App.Controls.QwertyKeyboard>("SearchKeyboard");
            CatalogLevelHost = nameScope?.Find<Panel>("CatalogLevelHost");
            CategoryTilesHost = nameScope?.Find<Panel>("CategoryTilesHost");
            CategoryTilesList = nameScope?.Find<ItemsControl>("CategoryTilesList");
            CategoryTilesPager = nameScope?.Find<ElbeVio.Pos.App.Controls.PagerBar>("CategoryTilesPager");
            ProductsHost = nameScope?.Find<Panel>("ProductsHost");
            ProductsList = nameScope?.Find<ItemsControl>("ProductsList");
            ProductsPager = nameScope?.Find<ElbeVio.Pos.App.Controls.PagerBar>("ProductsPager");
            OrdersPanel = nameScope?.Find<Border>("OrdersPanel");
            OrdersPanelTitle = nameScope?.Find<TextBlock>("OrdersPanelTitle");
            OrdersPanelBoardButton = nameScope?.Find<Button>("OrdersPanelBoardButton");
            PanelOrdersHost = nameScope?.Find<Panel>("PanelOrdersHost");
            PanelOrdersList = nameScope?.Find<ItemsControl>("PanelOrdersList");
            PanelOrdersPager = nameScope?.Find<ElbeVio.Pos.App.Controls.PagerBar>("PanelOrdersPager");
            TicketPanel = nameScope?.Find<Border>("TicketPanel");
            DestinationTitle = nameScope?.Find<TextBlock>("DestinationTitle");
            TicketOptionsButton = nameScope?.Find<Button>("TicketOptionsButton");
            TableAccessButton = nameScope?.Find<Button>("TableAccessButton");
            TableButtonText = nameScope?.Find<TextBlock>("TableButtonText");
            ParkButton = nameScope?.Find<Button>("ParkButton");
            CustomerButton = nameScope?.Find<Button>("CustomerButton");
            CustomerCard = nameScope?.Find<Border>("CustomerCard");
            CustomerCardTitle = nameScope?.Find<TextBlock>("CustomerCardTitle");
            CustomerCardDetail = nameScope?.Find<TextBlock>("CustomerCardDetail");
            EditCustomerButton = nameScope?.Find<Button>("EditCustomerButton");
            SaleBanner = nameScope?.Find<Border>("SaleBanner");
            BannerText = nameScope?.Find<TextBlock>("BannerText");
            KitchenNotice = nameScope?.Find<TextBlock>("KitchenNotice");
            ReprintButton = nameScope?.Find<Button>("ReprintButton");
            RecoverParkedLink = nameScope?.Find<Button>("RecoverParkedLink");
            LinesScroll = nameScope?.Find<ScrollViewer>("LinesScroll");
            CartRounds = nameScope?.Find<ItemsControl>("CartRounds");
            KitchenHint = nameScope?.Find<TextBlock>("KitchenHint");
            TotalText = nameScope?.Find<TextBlock>("TotalText");
            KitchenButton = nameScope?.Find<Button>("KitchenButton");
            ChargeButton = nameScope?.Find<Button>("ChargeButton");
            ChargeOnlyButton = nameScope?.Find<Button>("ChargeOnlyButton");
        }
    }
}
