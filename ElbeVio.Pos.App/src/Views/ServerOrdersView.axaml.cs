/*
 * Builds the orders screen in code. A header holds the filter chips, a refresh button and a status
 * indicator. Below it sit the offline and error notices and the board of order columns. A side
 * detail panel shows while an order is selected. Controls bind by path to the DataContext, and
 * their visibility follows flags such as HasSelection, CanCharge and SelectedCanCancel. The small
 * factory methods below supply the panels and item controls for the summary and action lists.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using ElbeVio.Pos.App.Controls;
using ElbeVio.Pos.App.ViewModels;

namespace ElbeVio.Pos.App.Views;

public partial class ServerOrdersView : UserControl
{
    /// <summary>
    /// Builds the view in code; the name scope is attached and completed only after every named
    /// control is registered.
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = new NameScope();

        var root = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        Content = root;

        var board = new Grid
        {
            Name = "Board",
            RowDefinitions = new RowDefinitions("Auto,Auto,*")
        };
        BindResource(board, MarginProperty, "PagePadding");
        nameScope.Register("Board", board);
        root.Children.Add(board);

        var header = new Grid
        {
            Name = "OrdersHeader",
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto"),
            ColumnSpacing = 12,
            Margin = new Thickness(0, 0, 0, 18)
        };
        nameScope.Register("OrdersHeader", header);
        board.Children.Add(header);

        header.Children.Add(new TextBlock
        {
            Classes = { "h1" },
            VerticalAlignment = VerticalAlignment.Center,
            Text = "Pedidos"
        });

        var filtersScroll = new ScrollStrip
        {
            Name = "FiltersScroll",
            HorizontalAlignment = HorizontalAlignment.Right
        };
        Grid.SetColumn(filtersScroll, 1);
        nameScope.Register("FiltersScroll", filtersScroll);
        header.Children.Add(filtersScroll);

        var orderFilters = new ItemsControl
        {
            Name = "OrderFilters",
            ItemsPanel = CreateChipPanelTemplate(),
            ItemTemplate = CreateChipTemplate()
        };
        orderFilters.Bind(ItemsControl.ItemsSourceProperty, new Binding("Filters"));
        nameScope.Register("OrderFilters", orderFilters);
        filtersScroll.Content = orderFilters;

        var refreshButton = new Button
        {
            Name = "RefreshOrdersButton",
            Classes = { "icon" },
            CornerRadius = new CornerRadius(20)
        };
        Grid.SetColumn(refreshButton, 2);
        refreshButton.Bind(Button.CommandProperty, new Binding("LoadCommand"));
        ToolTip.SetTip(refreshButton, "Actualizar");
        nameScope.Register("RefreshOrdersButton", refreshButton);
        var refreshIcon = new StrokeIcon { Size = 18 };
        BindResource(refreshIcon, StrokeIcon.DataProperty, "IconRefresh");
        refreshButton.Content = refreshIcon;
        header.Children.Add(refreshButton);

        var statusIndicator = new StatusIndicator();
        Grid.SetColumn(statusIndicator, 3);
        header.Children.Add(statusIndicator);

        var notices = new StackPanel
        {
            Spacing = 8,
            Margin = new Thickness(0, 0, 0, 12)
        };
        Grid.SetRow(notices, 1);
        board.Children.Add(notices);

        var offlineBorder = new Border { Classes = { "warn" } };
        offlineBorder.Bind(IsVisibleProperty, new Binding("!IsOnline"));
        notices.Children.Add(offlineBorder);

        var offlineGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            ColumnSpacing = 10
        };
        offlineBorder.Child = offlineGrid;

        var offlineIcon = new StrokeIcon
        {
            Size = 20,
            VerticalAlignment = VerticalAlignment.Top
        };
        BindResource(offlineIcon, StrokeIcon.DataProperty, "IconCloudOff");
        offlineGrid.Children.Add(offlineIcon);

        var offlineText = new TextBlock
        {
            Name = "OfflineText",
            TextWrapping = TextWrapping.Wrap,
            FontWeight = FontWeight.SemiBold
        };
        Grid.SetColumn(offlineText, 1);
        offlineText.Bind(TextBlock.TextProperty, new Binding("OfflineText"));
        nameScope.Register("OfflineText", offlineText);
        offlineGrid.Children.Add(offlineText);

        var errorBorder = new Border { Classes = { "bad" } };
        errorBorder.Bind(IsVisibleProperty, new Binding("Error") { Converter = ObjectConverters.IsNotNull });
        notices.Children.Add(errorBorder);

        var errorText = new TextBlock { Classes = { "error" } };
        errorText.Bind(TextBlock.TextProperty, new Binding("Error"));
        errorBorder.Child = errorText;

        var orderColumns = new ItemsControl
        {
            Name = "OrderColumns",
            ItemsPanel = CreateColumnsPanelTemplate(),
            ItemTemplate = new FuncDataTemplate<OrderColumnViewModel>((_, _) => (Control)OrderColumnBuilder.BuildOrderColumn(null!))
        };
        Grid.SetRow(orderColumns, 2);
        orderColumns.Bind(ItemsControl.ItemsSourceProperty, new Binding("Columns"));
        nameScope.Register("OrderColumns", orderColumns);
        board.Children.Add(orderColumns);

        var orderDetail = new Border
        {
            Name = "OrderDetail",
            Classes = { "aside" },
            Width = 360,
            Padding = new Thickness(24, 20, 20, 20)
        };
        Grid.SetColumn(orderDetail, 1);
        orderDetail.Bind(IsVisibleProperty, new Binding("HasSelection"));
        nameScope.Register("OrderDetail", orderDetail);
        root.Children.Add(orderDetail);

        var detailGrid = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*,Auto"),
            RowSpacing = 16
        };
        orderDetail.Child = detailGrid;

        var detailHeader = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        detailGrid.Children.Add(detailHeader);

        var titleStack = new StackPanel();
        detailHeader.Children.Add(titleStack);

        var channelText = new TextBlock { Classes = { "eyebrow", "brand" } };
        channelText.Bind(TextBlock.TextProperty, new Binding("Selected.ChannelText") { FallbackValue = "" });
        titleStack.Children.Add(channelText);

        var orderTitle = new TextBlock
        {
            Name = "OrderTitle",
            Classes = { "h2" },
            Margin = new Thickness(0, 4, 0, 0),
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        orderTitle.Bind(TextBlock.TextProperty, new Binding("Selected.Title") { FallbackValue = "" });
        nameScope.Register("OrderTitle", orderTitle);
        titleStack.Children.Add(orderTitle);

        var subtitleText = new TextBlock
        {
            Classes = { "muted", "small" },
            Margin = new Thickness(0, 2, 0, 0),
            TextWrapping = TextWrapping.Wrap
        };
        subtitleText.Bind(TextBlock.TextProperty, new Binding("Selected.Subtitle") { FallbackValue = "" });
        titleStack.Children.Add(subtitleText);

        var closeButton = new Button
        {
            Classes = { "ghost", "icon" },
            VerticalAlignment = VerticalAlignment.Top
        };
        Grid.SetColumn(closeButton, 1);
        closeButton.Bind(Button.CommandProperty, new Binding("ClearSelectionCommand"));
        ToolTip.SetTip(closeButton, "Cerrar");
        var closeIcon = new StrokeIcon { Size = 20 };
        BindResource(closeIcon, StrokeIcon.DataProperty, "IconClose");
        closeButton.Content = closeIcon;
        detailHeader.Children.Add(closeButton);

        var detailScroll = new ScrollViewer { HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled };
        Grid.SetRow(detailScroll, 1);
        detailGrid.Children.Add(detailScroll);

        var detailBody = new StackPanel { Spacing = 10 };
        detailScroll.Content = detailBody;

        var summaryBorder = new Border { Classes = { "inset" } };
        detailBody.Children.Add(summaryBorder);

        var summaryRows = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(CreateSummaryPanel),
            ItemTemplate = new FuncDataTemplate<SummaryRow>((_, _) => CreateSummaryItem())
        };
        summaryRows.Bind(ItemsControl.ItemsSourceProperty, new Binding("DetailLines"));
        summaryBorder.Child = summaryRows;

        var notesText = new TextBlock
        {
            Classes = { "muted", "small" },
            TextWrapping = TextWrapping.Wrap
        };
        notesText.Bind(TextBlock.TextProperty, new Binding("DetailNotes"));
        notesText.Bind(IsVisibleProperty, new Binding("DetailNotes") { Converter = ObjectConverters.IsNotNull });
        detailBody.Children.Add(notesText);

        var deliveryText = new TextBlock
        {
            Classes = { "muted", "small" },
            TextWrapping = TextWrapping.Wrap
        };
        deliveryText.Bind(TextBlock.TextProperty, new Binding("DetailDelivery"));
        deliveryText.Bind(IsVisibleProperty, new Binding("DetailDelivery") { Converter = ObjectConverters.IsNotNull });
        detailBody.Children.Add(deliveryText);

        var footer = new StackPanel { Spacing = 10 };
        Grid.SetRow(footer, 2);
        detailGrid.Children.Add(footer);

        var totalGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        footer.Children.Add(totalGrid);

        var itemsText = new TextBlock
        {
            Classes = { "muted" },
            FontSize = 14,
            VerticalAlignment = VerticalAlignment.Bottom,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        itemsText.Bind(TextBlock.TextProperty, new Binding("Selected.ItemsText") { FallbackValue = "" });
        totalGrid.Children.Add(itemsText);

        var orderDetailTotal = new TextBlock
        {
            Name = "OrderDetailTotal",
            Classes = { "amount" }
        };
        Grid.SetColumn(orderDetailTotal, 1);
        BindResource(orderDetailTotal, TextBlock.FontSizeProperty, "FontSizeHeading");
        orderDetailTotal.Bind(TextBlock.TextProperty, new Binding("DetailTotal"));
        nameScope.Register("OrderDetailTotal", orderDetailTotal);
        totalGrid.Children.Add(orderDetailTotal);

        var statusActions = new ItemsControl
        {
            Name = "OrderStatusActions",
            ItemsPanel = new FuncTemplate<Panel?>(CreateActionPanel),
            ItemTemplate = new FuncDataTemplate<OrderActionViewModel>((_, _) => CreateActionItem())
        };
        statusActions.Bind(ItemsControl.ItemsSourceProperty, new Binding("Selected.DetailActions") { FallbackValue = null });
        nameScope.Register("OrderStatusActions", statusActions);
        footer.Children.Add(statusActions);

        var modifyGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,10,*") };
        modifyGrid.Bind(IsVisibleProperty, new Binding("SelectedCanCancel"));
        footer.Children.Add(modifyGrid);

        var cancelButton = new Button
        {
            Name = "CancelOrderButton",
            Classes = { "danger", "stretch" },
            MinHeight = 52
        };
        BindResource(cancelButton, TemplatedControl.CornerRadiusProperty, "RadiusField");
        cancelButton.Bind(ContentControl.ContentProperty, new Binding("CancelText"));
        cancelButton.Bind(Button.CommandProperty, new Binding("CancelOrderCommand"));
        nameScope.Register("CancelOrderButton", cancelButton);
        modifyGrid.Children.Add(cancelButton);

        var refundButton = new Button
        {
            Name = "RefundOrderLineButton",
            Classes = { "stretch" },
            MinHeight = 52,
            Content = "Abonar línea"
        };
        Grid.SetColumn(refundButton, 2);
        BindResource(refundButton, TemplatedControl.CornerRadiusProperty, "RadiusField");
        refundButton.Bind(Button.CommandProperty, new Binding("RefundLineCommand"));
        refundButton.Bind(IsVisibleProperty, new Binding("SelectedCanRefundLine"));
        nameScope.Register("RefundOrderLineButton", refundButton);
        modifyGrid.Children.Add(refundButton);

        var chargeButton = new Button
        {
            Name = "ChargeOrderButton",
            Classes = { "primary", "large", "stretch" }
        };
        chargeButton.Bind(Button.CommandProperty, new Binding("ChargeCommand"));
        chargeButton.Bind(ContentControl.ContentProperty, new Binding("Selected.ChargeButtonText") { FallbackValue = "Cobrar" });
        chargeButton.Bind(IsVisibleProperty, new Binding("CanCharge"));
        nameScope.Register("ChargeOrderButton", chargeButton);
        footer.Children.Add(chargeButton);

        var chargeHint = new TextBlock
        {
            Classes = { "muted", "caption" },
            TextWrapping = TextWrapping.Wrap,
            Text = "El servidor confirma el cobro antes de imprimir el ticket."
        };
        chargeHint.Bind(IsVisibleProperty, new Binding("CanCharge"));
        footer.Children.Add(chargeHint);

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    private static Panel? CreateSummaryPanel() => new StackPanel { Spacing = 6 };

    /// <summary>One label/value line of the order detail; a strong line is the total.</summary>
    private static Control CreateSummaryItem()
    {
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), ColumnSpacing = 8 };
        var label = new TextBlock { TextWrapping = TextWrapping.Wrap };
        label.Bind(TextBlock.TextProperty, new Binding("Label"));
        // Both label and value toggle h3 from the same IsStrong flag, so a strong row's two halves
        // stay styled alike.
        label.BindClass("h3", new Binding("IsStrong"), null!);
        grid.Children.Add(label);
        var value = new TextBlock { Classes = { "amount" } };
        Grid.SetColumn(value, 1);
        value.Bind(TextBlock.TextProperty, new Binding("Value"));
        value.BindClass("h3", new Binding("IsStrong"), null!);
        grid.Children.Add(value);
        return grid;
    }

    /// <summary>
    /// Two fixed columns lay the actions out in pairs; three actions, for example, fill two rows
    /// with one cell left empty.
    /// </summary>
    private static Panel? CreateActionPanel() => new UniformGrid { Columns = 2, ColumnSpacing = 10, RowSpacing = 10 };

    /// <summary>One status action of the selected order (accept, ready, reject...).</summary>
    private Control CreateActionItem()
    {
        var button = new Button { Classes = { "stretch" }, MinHeight = 52 };
        // Primary and danger classes each follow their own flag, so an action can carry either,
        // both or neither.
        button.BindClass("primary", new Binding("IsPrimary"), null!);
        button.BindClass("danger", new Binding("IsDanger"), null!);
        BindResource(button, TemplatedControl.CornerRadiusProperty, "RadiusField");
        button.Bind(ContentControl.ContentProperty, new Binding("Label"));
        button.Bind(Button.CommandProperty, new Binding("RunCommand"));
        return button;
    }

    /// <summary>
    /// Binds to the resource observable, so the value follows theme or resource changes instead of
    /// being read once.
    /// </summary>
    private void BindResource(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        target.Bind(property, this.GetResourceObservable(key));
    }
}
