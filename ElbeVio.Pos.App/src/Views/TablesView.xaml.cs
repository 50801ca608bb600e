/*
 * Builds the tables screen in code: a header with room tabs, a toolbar with the legend and the
 * plan/grid toggle, notices, the table area and a side panel for the selected table. Visibility,
 * text and actions come from bindings to properties and commands on the DataContext.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using ElbeVio.Pos.App.Controls;
using ElbeVio.Pos.App.ViewModels;

namespace ElbeVio.Pos.App.Views;

/// <summary>
/// Cockpit de sala: arriba las salas disponibles y la leyenda, en el centro
/// las mesas (plano o rejilla) y a la derecha el detalle de la mesa elegida.
/// </summary>
public partial class TablesView : UserControl
{
    /// <summary>
    /// The tree is built once, here, and its bindings resolve against whatever DataContext is
    /// assigned later.
    /// </summary>
    public TablesView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Builds the view in code and registers each named control in a NameScope, attached to the
    /// view only after the whole tree is built, so lookups by name resolve.
    /// </summary>
    private void InitializeComponent()
    {
        var names = new NameScope();

        T Named<T>(T element, string name) where T : StyledElement
        {
            element.Name = name;
            names.Register(name, element);
            return element;
        }

        StrokeIcon Icon(string key, double size)
        {
            var icon = new StrokeIcon { Size = size };
            icon.SetValue(StrokeIcon.DataProperty, Resource(key));
            return icon;
        }

        TextBlock LegendLabel(string path)
        {
            var label = new TextBlock { Classes = { "muted", "small" }, VerticalAlignment = VerticalAlignment.Center };
            label.Bind(TextBlock.TextProperty, new Binding(path));
            return label;
        }

        StackPanel LegendEntry(Border swatch, TextBlock label) => new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            Margin = new Thickness(0, 0, 18, 0),
            Children = { swatch, label },
        };

        Button ActionButton(string name, string commandPath)
        {
            var button = Named(new Button
            {
                Classes = { "stretch" },
                MinHeight = 52,
                Padding = new Thickness(8, 0),
                FontWeight = FontWeight.SemiBold,
            }, name);
            button.SetValue(TemplatedControl.CornerRadiusProperty, Resource("RadiusField"));
            button.Bind(Button.CommandProperty, new Binding(commandPath));
            return button;
        }

        DataTemplates.Add(new FuncDataTemplate<TableTileViewModel>((_, _) => CreateTableTile()));

        var root = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        Content = root;

        var main = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,Auto,*"), RowSpacing = 16 };
        main.SetValue(Layoutable.MarginProperty, Resource("PagePadding"));
        root.Children.Add(main);

        // Cabecera: título, salas y estado.
        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"), ColumnSpacing = 16 };
        main.Children.Add(header);

        header.Children.Add(new TextBlock { Classes = { "h1" }, VerticalAlignment = VerticalAlignment.Center, Text = "Mesas" });

        var roomTabsStrip = Named(new ScrollStrip { HorizontalAlignment = HorizontalAlignment.Right }, "RoomTabsStrip");
        Grid.SetColumn(roomTabsStrip, 1);
        roomTabsStrip.Bind(Visual.IsVisibleProperty, new Binding("ShowRoomTabs"));
        header.Children.Add(roomTabsStrip);

        var roomTabs = Named(new ItemsControl
        {
            ItemsPanel = RoomTabsPanelTemplate,
            ItemTemplate = RoomTabTemplate,
        }, "RoomTabs");
        roomTabs.Bind(ItemsControl.ItemsSourceProperty, new Binding("Rooms"));
        roomTabsStrip.Content = new Border { Classes = { "segmented", "compact" }, Child = roomTabs };

        var statusIndicator = new StatusIndicator();
        Grid.SetColumn(statusIndicator, 2);
        header.Children.Add(statusIndicator);

        // Barra: leyenda, modo de vista y actualizar.
        var toolbar = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"), ColumnSpacing = 12 };
        Grid.SetRow(toolbar, 1);
        main.Children.Add(toolbar);

        var legend = Named(new WrapPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center }, "TablesLegend");
        toolbar.Children.Add(legend);

        legend.Children.Add(LegendEntry(new Border { Classes = { "swatch" } }, LegendLabel("FreeLegend")));
        legend.Children.Add(LegendEntry(new Border { Classes = { "swatch", "occupied" } }, Named(LegendLabel("OccupiedLegend"), "OccupiedLegend")));
        legend.Children.Add(LegendEntry(new Border { Classes = { "swatch", "bill" } }, LegendLabel("BillLegend")));

        var pendingEntry = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            Children = { new Border { Classes = { "swatch", "pending" } }, LegendLabel("PendingLegend") },
        };
        pendingEntry.Bind(Visual.IsVisibleProperty, new Binding("HasPendingTables"));
        legend.Children.Add(pendingEntry);

        var layoutToggle = Named(new Border { Classes = { "segmented", "compact" }, VerticalAlignment = VerticalAlignment.Center }, "TablesLayoutToggle");
        Grid.SetColumn(layoutToggle, 1);
        layoutToggle.Bind(Visual.IsVisibleProperty, new Binding("HasFloorPlan"));
        toolbar.Children.Add(layoutToggle);

        var planIcon = Icon("IconTable", 16);
        planIcon.VerticalAlignment = VerticalAlignment.Center;
        var planButton = Named(new Button
        {
            Classes = { "segment", "compact" },
            Padding = new Thickness(12, 0),
            Content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
                Children = { planIcon, new TextBlock { Text = "Plano", VerticalAlignment = VerticalAlignment.Center } },
            },
        }, "PlanLayoutButton");
        planButton.BindClass("selected", new Binding("IsPlanLayout"), null);
        planButton.Bind(Button.CommandProperty, new Binding("ShowPlanCommand"));
        ToolTip.SetTip(planButton, "Plano de la sala");

        var gridIcon = Icon("IconGrid", 16);
        gridIcon.VerticalAlignment = VerticalAlignment.Center;
        var gridButton = Named(new Button
        {
            Classes = { "segment", "compact" },
            Padding = new Thickness(12, 0),
            Content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
                Children = { gridIcon, new TextBlock { Text = "Rejilla", VerticalAlignment = VerticalAlignment.Center } },
            },
        }, "GridLayoutButton");
        gridButton.BindClass("selected", new Binding("IsGridLayout"), null);
        gridButton.Bind(Button.CommandProperty, new Binding("ShowGridCommand"));
        ToolTip.SetTip(gridButton, "Mesas en rejilla");

        layoutToggle.Child = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4, Children = { planButton, gridButton } };

        var refreshButton = Named(new Button
        {
            Classes = { "ghost" },
            MinHeight = 32,
            Padding = new Thickness(10, 0),
            Content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
                Children =
                {
                    Icon("IconRefresh", 16),
                    new TextBlock { Classes = { "small" }, Text = "Actualizar", VerticalAlignment = VerticalAlignment.Center },
                },
            },
        }, "RefreshTablesButton");
        Grid.SetColumn(refreshButton, 2);
        refreshButton.Bind(Button.CommandProperty, new Binding("RefreshCommand"));
        toolbar.Children.Add(refreshButton);

        // Avisos: modo sin conexión y envíos pendientes.
        var notices = new StackPanel { Spacing = 8 };
        Grid.SetRow(notices, 2);
        main.Children.Add(notices);

        var readOnlyIcon = Icon("IconCloudOff", 20);
        readOnlyIcon.VerticalAlignment = VerticalAlignment.Top;
        var readOnlyText = Named(new TextBlock { TextWrapping = TextWrapping.Wrap, FontWeight = FontWeight.SemiBold }, "TablesReadOnly");
        Grid.SetColumn(readOnlyText, 1);
        readOnlyText.Bind(TextBlock.TextProperty, new Binding("ReadOnlyMessage"));
        var readOnlyBorder = new Border
        {
            Classes = { "warn" },
            Child = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*"), ColumnSpacing = 10, Children = { readOnlyIcon, readOnlyText } },
        };
        readOnlyBorder.Bind(Visual.IsVisibleProperty, new Binding("IsReadOnly"));
        notices.Children.Add(readOnlyBorder);

        var pendingIcon = Icon("IconPark", 20);
        pendingIcon.Classes.Add("brand");
        pendingIcon.VerticalAlignment = VerticalAlignment.Top;
        var pendingText = Named(new TextBlock { TextWrapping = TextWrapping.Wrap, FontWeight = FontWeight.SemiBold }, "PendingSendNotice");
        Grid.SetColumn(pendingText, 1);
        pendingText.Bind(TextBlock.TextProperty, new Binding("PendingSendMessage"));
        var pendingBorder = new Border
        {
            Classes = { "notice" },
            Child = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*"), ColumnSpacing = 10, Children = { pendingIcon, pendingText } },
        };
        pendingBorder.Bind(Visual.IsVisibleProperty, new Binding("HasPendingSend"));
        notices.Children.Add(pendingBorder);

        // Zona de mesas: plano, rejilla paginada o aviso de vacío.
        var floorCard = new Border { Classes = { "card" }, Padding = new Thickness(12), ClipToBounds = true };
        Grid.SetRow(floorCard, 3);
        floorCard.SetValue(Border.CornerRadiusProperty, Resource("RadiusPanel"));
        main.Children.Add(floorCard);

        var floorArea = Named(new Panel(), "FloorArea");
        floorArea.Bind(FitViewport.PagerProperty, new Binding("TablePager"));
        floorCard.Child = floorArea;

        var floorPlan = Named(new ItemsControl { ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)BuildFloorPlanPanel()) }, "FloorPlan");
        floorPlan.Bind(ItemsControl.ItemsSourceProperty, new Binding("FloorTables"));
        floorPlan.Bind(Visual.IsVisibleProperty, new Binding("IsPlanLayout"));
        floorArea.Children.Add(floorPlan);

        var tableGridHost = Named(new Panel(), "TableGridHost");
        tableGridHost.Bind(Visual.IsVisibleProperty, new Binding("IsGridLayout"));
        floorArea.Children.Add(tableGridHost);

        var tableGrid = Named(new ItemsControl
        {
            VerticalAlignment = VerticalAlignment.Top,
            ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)BuildFitGrid()),
        }, "TableGrid");
        tableGrid.Bind(ItemsControl.ItemsSourceProperty, new Binding("TablePager.Items"));
        tableGridHost.Children.Add(tableGrid);

        var tablesPager = Named(new PagerBar(), "TablesPager");
        tablesPager.Bind(DataContextProperty, new Binding("TablePager"));
        tableGridHost.Children.Add(tablesPager);

        var emptyIcon = Icon("IconTable", 40);
        emptyIcon.Classes.Add("muted");
        emptyIcon.StrokeThickness = 1.4;
        emptyIcon.HorizontalAlignment = HorizontalAlignment.Center;
        var tablesEmpty = Named(new StackPanel
        {
            Spacing = 10,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            MaxWidth = 440,
            Children =
            {
                emptyIcon,
                new TextBlock { Classes = { "h3" }, HorizontalAlignment = HorizontalAlignment.Center, Text = "Sin plano de mesas" },
                new TextBlock
                {
                    Classes = { "muted" },
                    TextWrapping = TextWrapping.Wrap,
                    TextAlignment = TextAlignment.Center,
                    Text = "Crea las salas y las mesas en el panel (Mesas) y sincroniza la carta. Mientras tanto aquí salen las mesas con cuenta abierta.",
                },
            },
        }, "TablesEmpty");
        tablesEmpty.Bind(Visual.IsVisibleProperty, new Binding("IsEmpty"));
        floorArea.Children.Add(tablesEmpty);

        // Detalle de la mesa elegida.
        var tableDetail = Named(new Border { Classes = { "aside" }, Width = 360, Padding = new Thickness(20, 24, 20, 20) }, "TableDetail");
        Grid.SetColumn(tableDetail, 1);
        root.Children.Add(tableDetail);

        var detailPanel = new Panel();
        tableDetail.Child = detailPanel;

        var placeholderIcon = Icon("IconTable", 36);
        placeholderIcon.Classes.Add("muted");
        placeholderIcon.StrokeThickness = 1.4;
        placeholderIcon.HorizontalAlignment = HorizontalAlignment.Center;
        var placeholderTitle = new TextBlock { Classes = { "muted" }, HorizontalAlignment = HorizontalAlignment.Center, Text = "Elige una mesa" };
        placeholderTitle.SetValue(TextBlock.FontSizeProperty, Resource("FontSizeBodyLarge"));
        var placeholder = new StackPanel
        {
            Spacing = 10,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12),
            Children =
            {
                placeholderIcon,
                placeholderTitle,
                new TextBlock
                {
                    Classes = { "muted", "small" },
                    TextWrapping = TextWrapping.Wrap,
                    TextAlignment = TextAlignment.Center,
                    Text = "Verás sus rondas y pases, y podrás pedir, marchar, imprimir la cuenta o cobrarla.",
                },
            },
        };
        placeholder.Bind(Visual.IsVisibleProperty, new Binding("!HasSelection"));
        detailPanel.Children.Add(placeholder);

        var detail = new Grid { RowDefinitions = new RowDefinitions("Auto,*,Auto,Auto,Auto"), RowSpacing = 18 };
        detail.Bind(Visual.IsVisibleProperty, new Binding("HasSelection"));
        detailPanel.Children.Add(detail);

        var stateText = Named(new TextBlock { Classes = { "eyebrow", "brand" } }, "SelectedTableState");
        stateText.SetValue(TextBlock.FontSizeProperty, Resource("FontSizeSmall"));
        stateText.Bind(TextBlock.TextProperty, new Binding("SelectedTable.StateText") { FallbackValue = "" });
        var titleText = Named(new TextBlock { Classes = { "title" }, Margin = new Thickness(0, 4, 0, 0) }, "SelectedTableTitle");
        titleText.Bind(TextBlock.TextProperty, new Binding("SelectedTable.Name") { FallbackValue = "" });
        var subtitleText = new TextBlock { Classes = { "muted" }, FontSize = 14, Margin = new Thickness(0, 2, 0, 0), TextWrapping = TextWrapping.Wrap };
        subtitleText.Bind(TextBlock.TextProperty, new Binding("SelectedTableSubtitle"));
        detail.Children.Add(new StackPanel { Children = { stateText, titleText, subtitleText } });

        var tableRounds = Named(new Border { Classes = { "inset" }, VerticalAlignment = VerticalAlignment.Top }, "TableRounds");
        Grid.SetRow(tableRounds, 1);
        tableRounds.Bind(Visual.IsVisibleProperty, new Binding("HasOpenAccount"));
        detail.Children.Add(tableRounds);

        var roundsGrid = new Grid { RowDefinitions = new RowDefinitions("*,Auto,Auto"), RowSpacing = 10 };
        tableRounds.Child = roundsGrid;

        var roundsList = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)BuildCardStack()),
            ItemTemplate = new FuncDataTemplate<TableRoundRow>((_, _) => BuildCardRow()),
        };
        roundsList.Bind(ItemsControl.ItemsSourceProperty, new Binding("SelectedTableRounds"));
        roundsGrid.Children.Add(Named(new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = roundsList,
        }, "TableRoundsScroll"));

        var divider = new Border { Classes = { "divider" } };
        Grid.SetRow(divider, 1);
        divider.Bind(Border.BackgroundProperty, divider.GetResourceObservable("BorderBrush"));
        roundsGrid.Children.Add(divider);

        var totalText = Named(new TextBlock { Classes = { "amount" } }, "SelectedTableTotal");
        Grid.SetColumn(totalText, 1);
        totalText.SetValue(TextBlock.FontSizeProperty, Resource("FontSizeHeading"));
        totalText.Bind(TextBlock.TextProperty, new Binding("SelectedTableTotal"));
        var totalRow = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Children =
            {
                new TextBlock { Classes = { "muted" }, FontSize = 14, VerticalAlignment = VerticalAlignment.Bottom, Text = "Total cuenta" },
                totalText,
            },
        };
        Grid.SetRow(totalRow, 2);
        roundsGrid.Children.Add(totalRow);

        var parkedText = new TextBlock { Classes = { "small" }, TextWrapping = TextWrapping.Wrap, FontWeight = FontWeight.SemiBold };
        parkedText.Bind(TextBlock.TextProperty, new Binding("ParkedMessage"));
        var sendParkedButton = Named(new Button { Classes = { "secondary", "stretch" }, Content = "Enviar a la cuenta de la mesa" }, "SendParkedButton");
        sendParkedButton.SetValue(Layoutable.MinHeightProperty, Resource("ControlHeight"));
        sendParkedButton.Bind(Button.CommandProperty, new Binding("SendParkedCommand"));
        sendParkedButton.Bind(InputElement.IsEnabledProperty, new Binding("CanSendParked"));
        var parkedNotice = new Border { Classes = { "notice" }, Child = new StackPanel { Spacing = 10, Children = { parkedText, sendParkedButton } } };
        Grid.SetRow(parkedNotice, 2);
        parkedNotice.Bind(Visual.IsVisibleProperty, new Binding("HasParkedItems"));
        detail.Children.Add(parkedNotice);

        var tableActions = Named(new UniformGrid { Columns = 2, ColumnSpacing = 10, RowSpacing = 10 }, "TableActions");
        Grid.SetRow(tableActions, 3);
        tableActions.Bind(Visual.IsVisibleProperty, new Binding("HasOpenAccount"));
        detail.Children.Add(tableActions);

        var fireButton = ActionButton("FireButton", "FireCommand");
        fireButton.Bind(ContentControl.ContentProperty, new Binding("FireLabel"));
        fireButton.Bind(InputElement.IsEnabledProperty, new Binding("CanFire"));
        tableActions.Children.Add(fireButton);

        var moveButton = ActionButton("MoveButton", "MoveTableCommand");
        moveButton.Content = "Mover / juntar";
        moveButton.Bind(InputElement.IsEnabledProperty, new Binding("CanEditAccount"));
        tableActions.Children.Add(moveButton);

        var printBillButton = ActionButton("PrintBillButton", "PrintBillCommand");
        printBillButton.Content = "Imprimir cuenta";
        printBillButton.Bind(InputElement.IsEnabledProperty, new Binding("CanEditAccount"));
        tableActions.Children.Add(printBillButton);

        var guestsButton = ActionButton("GuestsButton", "GuestsCommand");
        guestsButton.Content = "Comensales";
        guestsButton.Bind(InputElement.IsEnabledProperty, new Binding("CanEditAccount"));
        tableActions.Children.Add(guestsButton);

        var discountButton = ActionButton("TableDiscountButton", "DiscountCommand");
        discountButton.Content = "Descuento";
        discountButton.Bind(InputElement.IsEnabledProperty, new Binding("CanEditAccount"));
        tableActions.Children.Add(discountButton);

        var cancelAccountButton = ActionButton("CancelAccountButton", "CancelAccountCommand");
        cancelAccountButton.Classes.Add("danger");
        cancelAccountButton.Content = "Anular cuenta";
        cancelAccountButton.Bind(InputElement.IsEnabledProperty, new Binding("CanEditAccount"));
        tableActions.Children.Add(cancelAccountButton);

        var mainActions = new StackPanel { Spacing = 10 };
        Grid.SetRow(mainActions, 4);
        detail.Children.Add(mainActions);

        var openTableButton = Named(new Button { Classes = { "secondary", "large", "stretch" } }, "OpenTableButton");
        openTableButton.Bind(ContentControl.ContentProperty, new Binding("OpenTableLabel"));
        openTableButton.Bind(Button.CommandProperty, new Binding("OpenTableCommand"));
        mainActions.Children.Add(openTableButton);

        var chargeButton = Named(new Button { Classes = { "primary", "large", "stretch" } }, "TableChargeButton");
        chargeButton.Bind(ContentControl.ContentProperty, new Binding("ChargeLabel"));
        chargeButton.Bind(Button.CommandProperty, new Binding("ChargeCommand"));
        chargeButton.Bind(Visual.IsVisibleProperty, new Binding("HasOpenAccount"));
        chargeButton.Bind(InputElement.IsEnabledProperty, new Binding("CanEditAccount"));
        mainActions.Children.Add(chargeButton);

        NameScope.SetNameScope(this, names);
        names.Complete();
    }

    /// <summary>
    /// Looks up from this control first, then application resources; returns null when neither
    /// holds the key.
    /// </summary>
    private object? Resource(string key) =>
        this.TryFindResource(key, out var value)
            ? value
            : Application.Current?.TryFindResource(key, out value) == true ? value : null;
}
