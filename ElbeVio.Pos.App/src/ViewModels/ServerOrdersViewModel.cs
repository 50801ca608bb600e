using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using ElbeVio.Pos.App.Controls;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Permissions;
using ElbeVio.Pos.Core.Sales;
using ElbeVio.Pos.Sync;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>
/// The stream of orders placed outside the counter (online, QR, web, phone): a board by stage with filters by
/// channel and a detail panel beside it. Accepting, marking ready or out for reparto are status changes the
/// server confirms; charging goes through checkout against the existing order. Orders come from the server's
/// open orders (excluding closed), refreshed as the server reports changes and when this section opens.
/// </summary>
public sealed partial class ServerOrdersViewModel : ViewModelBase, Navigation.INavigationAware, ISectionPage, IDisposable
{
    /// <summary>
    /// This height is used both as the row height and as its minimum in the panel's grid spec
    /// below.
    /// </summary>
    public const double PanelRowHeight = 116d;

    private static readonly (string Key, string Label)[] FilterNames =
    [
        ("tpv", "TPV"),
        ("table", "Mesa"),
        ("qr", "QR mesa"),
        ("pickup", "Recogida"),
        ("delivery", "Delivery"),
        ("web", "Web"),
        ("whatsapp", "WhatsApp"),
    ];

    private readonly IServerOrdersService _orders;
    private readonly IOrderStatusService _statuses;
    private readonly ISyncStatus _status;
    private readonly PosSession _session;
    private readonly IOverlayService _overlay;
    private readonly CheckoutService _checkout;
    private readonly SaleViewModel _sale;
    private readonly IUiDispatcher _ui;
    private readonly TimeProvider _clock;
    private readonly IAlertSound _sound;
    private readonly PosPreferences _preferences;
    private readonly OrderActionsFlow _actions;
    /// <summary>
    /// Request ids, keyed by order, action and version, that must survive retries until the server
    /// gives a definite answer.
    /// </summary>
    private readonly Dictionary<string, string> _statusRequestIds = new(StringComparer.Ordinal);
    /// <summary>
    /// Ids already announced (or recorded as the baseline). Entries are never removed, so an order
    /// is announced at most once per view model.
    /// </summary>
    private readonly HashSet<string> _announced = new(StringComparer.Ordinal);
    private bool _announceBaseline;
    private bool _reloadQueued;
    private string _filter = "all";

    /// <summary>Active orders, oldest first; the board groups and filters them.</summary>
    public ObservableCollection<ServerOrderRowViewModel> Orders { get; } = [];

    /// <summary>The board's columns in stage order, each with its own pager.</summary>
    public IReadOnlyList<OrderColumnViewModel> Columns { get; } =
    [
        new OrderColumnViewModel(OrderStage.New, "Nuevos"),
        new OrderColumnViewModel(OrderStage.Preparing, "En preparación"),
        new OrderColumnViewModel(OrderStage.Ready, "Listos"),
    ];

    /// <summary>The channel filters, each with its own count.</summary>
    public ObservableCollection<OrderFilterViewModel> Filters { get; } = [];

    /// <summary>The panel's orders by stage, newest first within each stage.</summary>
    public ObservableCollection<ServerOrderRowViewModel> PanelOrders { get; } = [];

    /// <summary>The panel's pager — the shared fit-the-space/auto behaviour.</summary>
    public FitPager<ServerOrderRowViewModel> PanelPager { get; } = new(
        new GridFitSpec(220, 120, PanelRowHeight, 0, PanelRowHeight, 1, 0, 1, GridFit.DefaultPagerHeight, 1, 1));

    [ObservableProperty] public partial string PanelTitle { get; private set; } = "Pedidos";

    /// <summary>How many open orders sit in the new stage — the panel's badge.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasNew))]
    public partial int NewCount { get; private set; }

    public bool HasNew => NewCount > 0;

    /// <summary>Raised after the board has been rebuilt from the loaded orders.</summary>
    public event EventHandler? OrdersReloaded;

    /// <summary>Whether the server is reachable; loading and charging require it.</summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(ChargeCommand)), NotifyCanExecuteChangedFor(nameof(LoadCommand)),
     NotifyPropertyChangedFor(nameof(OfflineText))]
    public partial bool IsOnline { get; private set; }

    public string? OfflineText => IsOnline ? null :
        "Sin conexión con el servidor. Los pedidos QR, web y de mesa solo se aceptan, entregan y cobran con " +
        "conexión (el servidor tiene que confirmarlo). Las ventas de mostrador siguen funcionando.";

    /// <summary>The selected order, with its own detail (lines, totals, channel, payment, notes).</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasSelection), nameof(SelectedCanCharge), nameof(SelectedCanCancel), nameof(CancelText), nameof(SelectedCanRefundLine)),
     NotifyCanExecuteChangedFor(nameof(ChargeCommand))]
    public partial ServerOrderRowViewModel? Selected { get; private set; }

    /// <summary>An order can be cancelled or refunded while it is not closed.</summary>
    public bool SelectedCanCancel => Selected is { Stage: not OrderStage.Closed };

    /// <summary>The action says what it actually does: an unpaid order is cancelled, a paid one refunded.</summary>
    public string CancelText =>
        Selected?.Order.IsPaid == true ? "Devolver pedido" : "Anular pedido";

    /// <summary>Refunding one line only makes sense on a paid order with lines to refund.</summary>
    public bool SelectedCanRefundLine => Selected is { Order: { IsPaid: true, Lines.Count: > 0 } };

    public bool HasSelection => Selected is not null;

    /// <summary>Whether the selected order can be charged.</summary>
    public bool SelectedCanCharge => Selected?.CanCharge ?? false;

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(ChargeCommand)), NotifyCanExecuteChangedFor(nameof(LoadCommand))]
    public partial bool IsBusy { get; private set; }

    [ObservableProperty] public partial string? Error { get; private set; }

    [ObservableProperty] public partial bool IsEmpty { get; private set; }

    /// <summary>The selected order's lines, delivery charge, discount and partial payment, rebuilt on selection.</summary>
    public ObservableCollection<SummaryRow> DetailLines { get; } = [];

    /// <summary>The selected order's total: paid, pending or due.</summary>
    [ObservableProperty] public partial string? DetailTotal { get; private set; }

    /// <summary>The selected order's notes as entered, when it has any.</summary>
    [ObservableProperty] public partial string? DetailNotes { get; private set; }

    /// <summary>The delivery details (phone, address, instructions), when any were captured.</summary>
    [ObservableProperty] public partial string? DetailDelivery { get; private set; }

    public bool CanCharge => _session.Can(TpvAction.MarkPaid);

    public PosSection Section => PosSection.ServerOrders;

    /// <summary>How many new orders have been announced with the new-order sound.</summary>
    public int AnnouncedCount { get; private set; }

    public ServerOrdersViewModel(IServerOrdersService orders, IOrderStatusService statuses, ISyncStatus status,
        PosSession session, IOverlayService overlay, CheckoutService checkout,
        SaleViewModel sale, IUiDispatcher ui, TimeProvider clock, IAlertSound sound, PosPreferences preferences,
        OrderActionsFlow actions)
    {
        _actions = actions;
        _sound = sound;
        _preferences = preferences;

        _clock = clock;
        _orders = orders;
        _statuses = statuses;
        _status = status;
        _session = session;
        _overlay = overlay;
        _checkout = checkout;
        _sale = sale;
        _ui = ui;
        _orders.OrdersChanged += OnOrdersChanged;
        _status.Changed += OnStatusChanged;
        IsOnline = status.Current.Connection == ConnectionState.Online;
        // The sale is given this board so it can work with the loaded orders.
        sale.AttachOrdersBoard(this);
    }

    public async Task OnNavigatedToAsync() => await LoadAsync();

    private bool CanLoad() => IsOnline && !IsBusy;

    /// <summary>Refreshes the open orders, keeping the selection when the order is still open (revealed in its column).</summary>
    [RelayCommand(CanExecute = nameof(CanLoad))]
    public async Task LoadAsync()
    {
        // When offline, the board is emptied, not left with stale orders. The loaded orders are
        // not kept across a disconnect.
        if (!IsOnline)
        {
            Orders.Clear();
            Selected = null;
            RebuildBoard();
            return;
        }

        IsBusy = true;
        Error = null;
        try
        {
            // Rows are rebuilt from scratch on every load, so the selection is carried across by
            // order id, not by row reference.
            var keep = Selected?.Order.Id;
            var response = await _orders.GetOpenAsync();
            var now = _clock.GetUtcNow();
            Orders.Clear();
            var seen = new HashSet<string>(StringComparer.Ordinal);
            // Orders and BoardOrders are merged and deduplicated by id. The first occurrence wins,
            // so a row from Orders takes precedence over the same id in BoardOrders. The result is
            // then sorted oldest first.
            foreach (var order in response.Orders.Concat(response.BoardOrders).Where(o => seen.Add(o.Id)).OrderBy(o => o.CreatedAt))
            {
                var row = new ServerOrderRowViewModel(order, now, Select, ActAsync);
                // Closed orders are dropped here, so every later stage grouping only ever sees
                // New, Preparing or Ready.
                if (row.Stage != OrderStage.Closed)
                {
                    Orders.Add(row);
                }
            }
            RebuildBoard();
            AnnounceNewOrders();
            IsEmpty = Orders.Count == 0;
            // If the previously selected order is no longer open, the selection and its detail
            // lines are cleared instead of showing stale data.
            var kept = Orders.FirstOrDefault(o => o.Order.Id == keep);
            if (kept is not null)
            {
                Select(kept);
            }
            else
            {
                Selected = null;
                DetailLines.Clear();
            }
        }
        catch (PosApiException e)
        {
            Error = "No se pudieron cargar los pedidos: " + e.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>Plays the new-order sound for new-stage orders not announced before; the first load only records them.
    /// Respects the preference for the new-order sound.</summary>
    private void AnnounceNewOrders()
    {
        // Count is used for its side effect. The && chain only adds ids of new-stage orders that
        // are not ACCOUNT to _announced, and each id is counted once. Ids are recorded even when
        // the sound preference is off, so turning the sound on later does not replay orders that
        // are already showing.
        var news = Orders.Count(o => o.Stage == OrderStage.New && o.Order.BoardStage != "ACCOUNT" && _announced.Add(o.Order.Id));
        // On the first load, whatever is already open is only recorded as the baseline. Opening
        // the section therefore plays no sound for orders that were already waiting.
        if (!_announceBaseline)
        {
            _announceBaseline = true;
            return;
        }
        if (news > 0 && _preferences.NewOrderSound)
        {
            AnnouncedCount += news;
            _sound.NewOrder();
        }
    }

    /// <summary>Rebuilds the columns, the filter counts and the panel from the loaded orders.</summary>
    private void RebuildBoard()
    {
        var byChannel = Orders.GroupBy(o => o.ChannelKey).ToDictionary(g => g.Key, g => g.Count(), StringComparer.Ordinal);
        // If the chosen channel no longer has any open orders, the filter falls back to "all" so
        // the board never shows an empty filter that cannot be selected.
        if (_filter != "all" && !byChannel.ContainsKey(_filter))
        {
            _filter = "all";
        }

        Filters.Clear();
        Filters.Add(new OrderFilterViewModel("all", "Todos", Orders.Count, SelectFilter) { IsSelected = _filter == "all" });
        // Channel filters appear in FilterNames order and only for channels that have orders. A
        // channel key not listed there is still counted under "all" but gets no chip of its own.
        foreach (var (key, label) in FilterNames)
        {
            if (byChannel.TryGetValue(key, out var count))
            {
                Filters.Add(new OrderFilterViewModel(key, label, count, SelectFilter) { IsSelected = _filter == key });
            }
        }

        var visible = Orders.Where(o => _filter == "all" || o.ChannelKey == _filter).ToList();
        foreach (var column in Columns)
        {
            // Each column lists its stage newest first, unlike Orders, which is oldest first.
            column.Set(visible.Where(o => o.Stage == column.Stage).OrderByDescending(o => o.Order.CreatedAt), _filter);
        }

        // ACCOUNT board orders are excluded from the badge, matching the orders that the sound
        // skips.
        NewCount = Orders.Count(o => o.Stage == OrderStage.New && o.Order.BoardStage != "ACCOUNT");
        PanelOrders.Clear();
        // The panel is sorted by the OrderStage declaration order, then newest first within each
        // stage.
        foreach (var o in Orders.OrderBy(x => x.Stage).ThenByDescending(x => x.Order.CreatedAt))
        {
            PanelOrders.Add(o);
        }
        PanelPager.Show(PanelOrders.ToList(), "panel");
        PanelTitle = Orders.Count == 0 ? "Pedidos" : $"Pedidos · {Orders.Count}";
        OrdersReloaded?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Shows the chosen channel's orders (all of them).</summary>
    public void SelectFilter(OrderFilterViewModel filter)
    {
        ArgumentNullException.ThrowIfNull(filter);
        _filter = filter.Key;
        RebuildBoard();
    }

    /// <summary>Cancels or refunds the selected order through the order actions, clearing the selection when it is done.</summary>
    [RelayCommand]
    private async Task CancelOrderAsync()
    {
        var row = Selected;
        if (row is null)
        {
            return;
        }

        // A null result means the action did not go through, so the selection is kept. The reload
        // runs either way.
        var kind = await _actions.CancelOrderAsync(ServerOrderRef.From(row.Order), row.Order.Version);
        if (kind is not null)
        {
            ClearSelection();
        }

        await LoadAsync();
    }

    /// <summary>Refunds one line of the selected order: the line (picked directly when there is only one), then its units.</summary>
    [RelayCommand]
    private async Task RefundLineAsync()
    {
        var row = Selected;
        if (row is null)
        {
            return;
        }

        var lines = row.Order.Lines;
        string? pick;
        // With a single line there is nothing to choose, so the dialog is skipped.
        if (lines.Count == 1)
        {
            pick = lines[0].Id;
        }
        else
        {
            pick = await _overlay.ShowAsync<string?>(new ChoiceDialogViewModel(
                "Abonar una línea · pedido " + row.NumberText, "Se abona con su parte del descuento; después eliges cuántas unidades.",
                lines.Select(l => new ChoiceOption(l.Id, $"{l.Quantity} × {l.Name}", Money.FromCents(l.TotalCents).ToDisplayString())), "Cancelar"));
        }

        // Cancelling the dialog yields null, which matches no line id, so the method returns here.
        if (lines.FirstOrDefault(l => l.Id == pick) is not { } line)
        {
            return;
        }

        if (await _actions.PickRefundUnitsAsync(line.Name, line.Quantity, line.Quantity) is not { } units)
        {
            return;
        }
        await _actions.CancelLineAsync(ServerOrderRef.From(row.Order), line.Id, line.Name, units, row.Order.Version, line.Quantity);
        await LoadAsync();
    }

    /// <summary>Deselects the order.</summary>
    [RelayCommand]
    private void ClearSelection()
    {
        foreach (var order in Orders)
        {
            order.IsSelected = false;
        }
        Selected = null;
        DetailLines.Clear();
    }

    public async Task ChargeRowAsync(ServerOrderRowViewModel row)
    {
        ArgumentNullException.ThrowIfNull(row);
        Select(row);
        // The CanExecute check enforces the online, idle and chargeable conditions before a charge
        // starts from a row.
        if (ChargeCommand.CanExecute(null))
        {
            await ChargeCommand.ExecuteAsync(null);
        }
    }

    /// <summary>Selects a row (its own panel, and every column's viewport takes it in).</summary>
    public void Select(ServerOrderRowViewModel row)
    {
        ArgumentNullException.ThrowIfNull(row);
        foreach (var order in Orders)
        {
            order.IsSelected = ReferenceEquals(order, row);
        }
        Selected = row;
        foreach (var column in Columns)
        {
            column.Pager.Reveal(row);
        }
        DetailLines.Clear();
        foreach (var line in row.Order.Lines)
        {
            var extras = line.Modifiers.Count > 0 ? " (" + string.Join(", ", line.Modifiers.Select(m => m.Name)) + ")" : string.Empty;
            DetailLines.Add(new SummaryRow($"{line.Quantity} × {line.Name}{extras}", Money.FromCents(line.TotalCents).ToDisplayString()));
        }

        if (row.Order.DiscountCents > 0)
        {
            DetailLines.Add(new SummaryRow(row.Order.DiscountPercent is > 0 ? "Descuento " + AccountText.Percent(row.Order.DiscountPercent.Value) : "Descuento",
                "−" + Money.FromCents(row.Order.DiscountCents).ToDisplayString()));
        }

        if (row.Order.DeliveryFeeCents > 0)
        {
            DetailLines.Add(new SummaryRow("Gastos de envío", Money.FromCents(row.Order.DeliveryFeeCents).ToDisplayString()));
        }

        if (row.HasPartialPayment && !row.IsPaid)
        {
            DetailLines.Add(new SummaryRow("Ya pagado a cuenta", "−" + Money.FromCents(row.Order.PaidCents).ToDisplayString()));
        }
        DetailTotal = row.IsPaid ? "Pagado " + row.TotalText : row.HasPartialPayment ? "Pendiente " + row.DueText : "Total " + row.DueText;
        DetailNotes = string.IsNullOrWhiteSpace(row.Order.Notes) ? null : "Notas: " + row.Order.Notes;
        var parts = new[] { row.Order.CustomerPhone, row.Order.DeliveryAddress, row.Order.DeliveryNotes }
            .Where(t => !string.IsNullOrWhiteSpace(t)).ToList();
        DetailDelivery = parts.Count == 0 ? null : string.Join(" · ", parts);
    }

    private bool CanStartCharge() => IsOnline && !IsBusy && Selected is { } r && r.CanCharge;

    /// <summary>
    /// Charges the selected open order at the counter through checkout; the server confirms the charge before
    /// the ticket is printed. The ticket follow-up is the sale's own.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanStartCharge))]
    private async Task ChargeAsync()
    {
        // CanStartCharge guarantees that Selected is non-null when this command runs.
        var row = Selected!;
        var statement = $"{row.SourceText} · #{row.Order.OrderNumber} · el servidor confirma el cobro antes de imprimir";
        var outcome = await _checkout.ChargeServerAccountAsync(row.Order, row.Title, statement);
        // No outcome means the charge did not complete. The list is still reloaded in case the
        // server changed the order.
        if (outcome is null)
        {
            await LoadAsync();
            return;
        }

        // The reload happens before the ticket follow-up, so the charged order leaves the board
        // first.
        await LoadAsync();
        _overlay.Toast("Cuenta cobrada · ticket " + outcome.Issued.Sale.Invoice.Number, ToastKind.Success);
        await _sale.AfterIssuedAsync(outcome.Issued, outcome.ChangeCents, outcome.PrintReceipt);
        // A warning banner from the sale, such as a failed print, is repeated as a toast because
        // the sale screen is not the one showing.
        if (_sale.BannerIsWarning)
        {
            _overlay.Toast(_sale.BannerText ?? "No se pudo imprimir el ticket", ToastKind.Warning);
        }
    }

    /// <summary>A row's action: charging opens the charge, anything else selects the order and changes its status.</summary>
    private async Task ActAsync(ServerOrderRowViewModel row, string action)
    {
        if (action == "CHARGE")
        {
            // CHARGE skips the status path, so it needs neither the status permission check nor a
            // status request.
            await ChargeRowAsync(row);
            return;
        }

        Select(row);
        await ChangeStatusAsync(row, action);
    }

    public async Task ChangeStatusAsync(ServerOrderRowViewModel row, string action)
    {
        ArgumentNullException.ThrowIfNull(row);
        var reject = action == "REJECT";
        // Rejecting needs the cancel permission, and every other status change needs the manage
        // permission.
        var required = reject ? TpvAction.CancelOrder : TpvAction.AdvanceOrder;
        if (!_session.Can(required))
        {
            await _overlay.AlertAsync(ServerOrderRowViewModel.ActionLabel(action, row.IsPaid), UserText.MissingPermission(required));
            return;
        }
        if (!IsOnline)
        {
            await _overlay.AlertAsync("Sin conexión", "Los pedidos solo cambian de estado con conexión con el servidor.");
            return;
        }

        string? reason = null;
        if (reject)
        {
            reason = await _overlay.ShowAsync<string?>(new TextDialogViewModel(
                "Rechazar el pedido " + row.NumberText, "Se anula en el servidor y se avisa al cliente. Motivo:",
                "Rechazar pedido", null, ["Sin existencias", "Cocina cerrada", "Fuera de la zona de reparto", "Lo pide el cliente"],
                true, 200));
            // A null reason means the dialog was dismissed, so nothing is sent to the server.
            if (reason is null)
            {
                return;
            }
        }

        // The same stable id across a retried double-click keeps the server's transition dedup effective after a timeout.
        var statusKey = $"{row.Order.Id}:{action}:{row.Order.Version}";
        if (!_statusRequestIds.TryGetValue(statusKey, out var requestId))
        {
            requestId = PosIds.New();
            _statusRequestIds[statusKey] = requestId;
        }
        IsBusy = true;
        try
        {
            await _statuses.UpdateStatusAsync(row.Order.Id, new UpdateOrderStatusRequest
            {
                TpvUserId = _session.RequireUser().Id,
                Action = action,
                Reason = reason,
                ExpectedVersion = row.Order.Version,
                ClientRequestId = requestId,
            });
            _statusRequestIds.Remove(statusKey);
            _overlay.Toast("Pedido " + row.NumberText + ": " + StatusDoneText(action), ToastKind.Success);
        }
        catch (PosApiException e) when (e.StatusRejection is { } rejection)
        {
            _statusRequestIds.Remove(statusKey);
            // IsBusy is cleared before the dialog is awaited, so the commands are enabled again
            // while the explanation is on screen. The finally block clears it again for the other
            // paths.
            IsBusy = false;
            await ExplainRejectionAsync(row, rejection, e.Message);
        }
        catch (PosApiException e) when (e.Code == "ORDER_CONFLICT")
        {
            _statusRequestIds.Remove(statusKey);
            _overlay.Toast("El pedido " + row.NumberText + " ha cambiado en otro puesto: revísalo y repite.", ToastKind.Warning);
        }
        catch (PosApiException e)
        {
            // An uncertain failure keeps the id, because the server may have applied the change;
            // the next attempt sends the same id so the server can deduplicate it. Every other
            // failure drops the id so the next attempt starts clean.
            if (!e.IsUncertain)
            {
                _statusRequestIds.Remove(statusKey);
            }

            IsBusy = false;
            await _overlay.AlertAsync("No se pudo cambiar el pedido", AccountText.Error(e));
        }
        finally
        {
            IsBusy = false;
        }

        // The order is reloaded after every path (success, rejection, conflict or error), so the
        // board shows the server's current state and version.
        await LoadAsync();
    }

    private static string StatusDoneText(string action) => action switch
    {
        "ACCEPT" => "aceptado",
        "READY" => "listo",
        "OUT_FOR_DELIVERY" => "en reparto",
        "DELIVERED" => "entregado",
        "REJECT" => "rechazado",
        _ => "actualizado",
    };

    /// <summary>Explains a status refused for the order's state, offering to charge an unpaid delivery on the spot.</summary>
    private async Task ExplainRejectionAsync(ServerOrderRowViewModel row, OrderStatusRejectionDetails rejection, string message)
    {
        switch (rejection.Reason)
        {
            // UNPAID only offers charging when the row can be charged. Otherwise it falls through
            // to the generic message.
            case "UNPAID" when row.CanCharge:
                var charge = await _overlay.ConfirmAsync("Falta cobrar",
                    "El pedido " + row.NumberText + " no está cobrado: hay que cobrarlo antes de entregarlo o mandarlo a reparto.",
                    "Cobrar ahora", false, "Cancelar");
                if (charge)
                {
                    await ChargeRowAsync(row);
                }
                break;
            case "PAID_ONLINE":
                await _overlay.AlertAsync("Pagado online", "El pedido está pagado online: la devolución se hace en el panel (Pagos › Reembolsar), no desde el TPV.");
                break;
            case "PAID":
                await _overlay.AlertAsync("Cobrado en caja", "El pedido ya se cobró en caja: se anula con un abono desde Tickets.");
                break;
            case "ONLINE_PAYMENT_PENDING":
                await _overlay.AlertAsync("Pago en curso", "El cliente está pagando online. Espera a que termine el pago.");
                break;
            default:
                await _overlay.AlertAsync("No se puede", message);
                break;
        }
    }

    /// <summary>
    /// The sale draft for a sent order: its lines (with modifiers, notes and the delivery charge as a line), its
    /// discount, tip and the customer captured at order time, carrying the order's link (id + version).
    /// </summary>
    public static SaleDraft BuildDraft(OpenOrder order, string tpvUserId)
    {
        ArgumentNullException.ThrowIfNull(order);
        var lines = order.Lines.Select(l => new SaleLineDraft
        {
            ProductId = l.ProductId,
            Name = l.Name,
            Quantity = l.Quantity,
            UnitPriceCents = l.UnitPriceCents,
            TaxRate = l.TaxRate,
            Modifiers = l.Modifiers.Select(m => new SaleModifierDraft(m.ModifierId, m.Name, m.PriceCents)).ToList(),
            Notes = l.Notes,
        }).ToList();
        if (order.DeliveryFeeCents > 0)
        {
            lines.Add(new SaleLineDraft
            {
                Name = "Gastos de envío",
                Quantity = 1,
                UnitPriceCents = order.DeliveryFeeCents,
                TaxRate = order.Lines.Count > 0 ? order.Lines.Max(l => l.TaxRate) : 21,
            });
        }

        // A table id decides the type regardless of order.Type. Otherwise DELIVERY maps to
        // Delivery, PICKUP or TAKEAWAY maps to Takeaway (case-insensitive), and anything else maps
        // to Counter.
        var orderType = order.TableId is not null ? SaleOrderType.Table
            : order.Type.ToUpperInvariant() switch { "DELIVERY" => SaleOrderType.Delivery, "PICKUP" or "TAKEAWAY" => SaleOrderType.Takeaway, _ => SaleOrderType.Counter };
        // A customer is attached when any single identifying field is present, even if the others
        // are empty.
        var hasCustomer = !string.IsNullOrWhiteSpace(order.CustomerName) || !string.IsNullOrWhiteSpace(order.CustomerPhone)
                          || !string.IsNullOrWhiteSpace(order.DeliveryAddress) || order.CustomerId is not null;
        return new SaleDraft
        {
            TpvUserId = tpvUserId,
            OrderType = orderType,
            TableId = order.TableId,
            ServerOrderId = order.Id,
            ServerOrderVersion = order.Version,
            Lines = lines,
            DiscountCents = order.DiscountCents,
            TipCents = order.TipCents,
            Customer = hasCustomer ? new SaleCustomer
            {
                CustomerId = order.CustomerId,
                Name = Limit(order.CustomerName, 120),
                Phone = Limit(order.CustomerPhone, 40),
                Address = Limit(order.DeliveryAddress, 300),
                DeliveryNotes = Limit(order.DeliveryNotes, 500),
            } : null,
        };
    }

    private static string? Limit(string? value, int max)
    {
        var text = value?.Trim();
        // The value is trimmed first. Null or whitespace gives null, and longer text is cut to its
        // first max characters. For example, "  Ana  " with max 120 gives "Ana".
        return string.IsNullOrEmpty(text) ? null : text.Length <= max ? text : text[..max];
    }

    /// <summary>Coalesces a burst of server order events into one refresh (300 ms).</summary>
    private void OnOrdersChanged(object? sender, EventArgs e)
    {
        // The flag is only read and written on the UI thread. The 300 ms delay runs on the thread
        // pool and posts back, so a burst of events within that window produces a single reload.
        _ui.Post(() =>
        {
            if (_reloadQueued)
            {
                return;
            }

            _reloadQueued = true;
            Task.Delay(300).ContinueWith(_ => _ui.Post(() =>
            {
                _reloadQueued = false;
                // A reload is skipped while another load or status change holds IsBusy.
                if (!IsBusy)
                {
                    _ = LoadAsync();
                }
            }), TaskScheduler.Default);
        });
    }

    private void OnStatusChanged(object? sender, SyncSnapshot s) =>
        _ui.Post(() =>
        {
            var online = s.Connection == ConnectionState.Online;
            // Only an actual change of connectivity triggers a reload. Going offline clears the
            // board through LoadAsync, and coming back online refetches it.
            if (online == IsOnline)
            {
                return;
            }

            IsOnline = online;
            _ = LoadAsync();
        });

    public void Dispose()
    {
        _orders.OrdersChanged -= OnOrdersChanged;
        _status.Changed -= OnStatusChanged;
    }
}
