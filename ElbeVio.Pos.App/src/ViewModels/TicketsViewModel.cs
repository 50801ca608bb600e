using System.Collections.ObjectModel;
using System.Globalization;
using ElbeVio.Pos.App.Navigation;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Permissions;
using ElbeVio.Pos.Core.Sales;
using ElbeVio.Pos.Data.Sales;
using ElbeVio.Pos.Printing;
using ElbeVio.Pos.Sync;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>
/// «Tickets»: consultar, buscar, reimprimir, facturar y —con el permiso «credit_note_issue»— abonar lo ya cobrado.
/// </summary>
/// <remarks>
/// <para>
/// <b>Este terminal y todo el local.</b> El historial de este terminal sale de la base de datos local;
/// el de todo el local se le pide al servidor. Las ventas que cobró un TPV se abonan o se facturan desde
/// ese TPV; los demás pedidos del local se pueden copiar, facturar, anular o abonar por líneas.
/// </para>
/// </remarks>
public sealed partial class TicketsViewModel : ViewModelBase, INavigationAware, ISectionPage
{
    private static readonly CultureInfo SpanishDay = CultureInfo.GetCultureInfo("es-ES");

    private readonly ISalesStore _sales;
    private readonly PosSession _session;
    private readonly IOverlayService _overlay;
    private readonly CheckoutService _checkout;
    private readonly TimeProvider _clock;
    private readonly IServerOrderActions _server;
    private readonly OrderActionsFlow _actions;
    private readonly ISyncStatus _sync;
    private readonly InvoiceCustomerService _invoiceCustomers;

    private ITicketPreview? _preview;
    private ICatalogService? _catalog;

    public TicketsViewModel(ISalesStore sales, PosSession session, IOverlayService overlay,
        CheckoutService checkout, TimeProvider clock, IServerOrderActions server, OrderActionsFlow actions,
        ISyncStatus sync, InvoiceCustomerService invoiceCustomers,
        ITicketPreview? preview = null, ICatalogService? catalog = null)
    {
        InitPreview(preview, catalog);
        _invoiceCustomers = invoiceCustomers;
        _server = server;
        _actions = actions;
        _sync = sync;
        _clock = clock;
        // The first day shown is today, as given by the injected clock.
        _selectedDay = DateOnly.FromDateTime(clock.GetLocalNow().DateTime);
        _sales = sales;
        _session = session;
        _overlay = overlay;
        _checkout = checkout;
    }

    public PosSection Section => PosSection.Tickets;

    // ------------------------------------------------------------------
    //  Estado
    // ------------------------------------------------------------------

    /// <summary>Hoy, según el reloj local.</summary>
    private DateOnly Today => DateOnly.FromDateTime(_clock.GetLocalNow().DateTime);

    private DateOnly _selectedDay;

    /// <summary>El día cuyos tickets se muestran; nunca posterior a hoy.</summary>
    public DateOnly SelectedDay
    {
        get => _selectedDay;
        private set
        {
            if (SetProperty(ref _selectedDay, value))
            {
                OnPropertyChanged(nameof(DayText));
                OnPropertyChanged(nameof(IsToday));
                // NextDay and Today share CanGoForward, which depends on SelectedDay, so both must
                // be re-evaluated.
                NextDayCommand.NotifyCanExecuteChanged();
                TodayCommand.NotifyCanExecuteChanged();
            }
        }
    }

    /// <summary>El día de la consulta, en lenguaje natural: «Hoy, jueves 23 de julio».</summary>
    public string DayText
    {
        get
        {
            var date = SelectedDay.ToDateTime(TimeOnly.MinValue);
            var full = date.ToString("dddd d 'de' MMMM", SpanishDay);
            // "Hoy" or "Ayer" is added only for today and yesterday. The year appears only when it
            // differs from the current one.
            var prefix = SelectedDay == Today ? "Hoy, "
                : SelectedDay == Today.AddDays(-1) ? "Ayer, " : string.Empty;
            var year = SelectedDay.Year == Today.Year ? string.Empty
                : date.ToString(" 'de' yyyy", SpanishDay);
            var text = prefix + full + year;
            // The formatted date is never empty, so text[0] is always present. Only the first
            // letter is capitalized, using Spanish culture.
            return char.ToUpper(text[0], SpanishDay) + text[1..];
        }
    }

    public bool IsToday => SelectedDay == Today;

    private IReadOnlyList<TicketFilterViewModel>? _filters;

    public IReadOnlyList<TicketFilterViewModel> Filters => _filters ??=
    [
        new TicketFilterViewModel(TicketStatusFilter.All, "Todos", ApplyFilter) { IsSelected = true },
        new TicketFilterViewModel(TicketStatusFilter.Charged, "Cobrados", ApplyFilter),
        new TicketFilterViewModel(TicketStatusFilter.Refunded, "Abonados", ApplyFilter),
        new TicketFilterViewModel(TicketStatusFilter.PendingSync, "Pendientes de envío", ApplyFilter),
        new TicketFilterViewModel(TicketStatusFilter.Rejected, "Rechazadas", ApplyFilter),
    ];

    public TicketStatusFilter StatusFilter => _filter;

    [ObservableProperty]
    public partial string SearchText { get; set; } = string.Empty;

    public bool HasSearch => !string.IsNullOrWhiteSpace(SearchText);

    public ObservableCollection<TicketRowViewModel> Tickets { get; } = [];

    /// <summary>Los tickets de este terminal del día cargado, sin filtrar (de aquí salen la lista y los contadores).</summary>
    private List<TicketRowViewModel> _dayRows = [];

    /// <summary>Las ventas devueltas por el servidor, pendientes de resolver.</summary>
    private List<TicketRowViewModel> _rejectedRows = [];

    private TicketStatusFilter _filter;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSelection), nameof(CanRefundSelected), nameof(RefundHint))]
    [NotifyCanExecuteChangedFor(nameof(ReprintCommand), nameof(RefundCommand), nameof(PreviewCommand))]
    public partial TicketRowViewModel? Selected { get; private set; }

    public bool HasSelection => Selected is not null;

    public ObservableCollection<SummaryRow> DetailLines { get; } = [];
    public ObservableCollection<SummaryRow> DetailTotals { get; } = [];

    [ObservableProperty]
    public partial string? DetailTitle { get; private set; }

    [ObservableProperty]
    public partial string? DetailSubtitle { get; private set; }

    [ObservableProperty]
    public partial string CountText { get; private set; } = string.Empty;

    [ObservableProperty]
    public partial string EmptyText { get; private set; } = "Todavía no hay tickets en este equipo.";

    /// <summary>El rechazo del servidor, si la venta lo tiene.</summary>
    [ObservableProperty]
    public partial string? RejectionText { get; private set; }

    [ObservableProperty]
    public partial string SalesTotalText { get; private set; } = string.Empty;

    [ObservableProperty]
    public partial string RefundsTotalText { get; private set; } = string.Empty;

    [ObservableProperty]
    public partial string NetTotalText { get; private set; } = string.Empty;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ReprintCommand), nameof(RefundCommand), nameof(PreviewCommand))]
    public partial bool IsBusy { get; private set; }

    [ObservableProperty]
    public partial bool IsEmpty { get; private set; }

    public bool CanRefund => _session.Can(TpvAction.RefundOrder);

    public bool CanRefundSelected => Selected is { IsRefund: false, IsRefunded: false } && CanRefund;

    /// <summary>Por qué no se puede abonar el ticket seleccionado, si no se puede.</summary>
    public string? RefundHint => Selected switch
    {
        null => null,
        { IsRefund: true } => "Es un abono: no se puede abonar.",
        { IsRefunded: true } => "Este ticket ya está abonado.",
        _ => CanRefund ? null : "Abonar: " + UserText.MissingPermission(TpvAction.RefundOrder),
    };

    partial void OnSelectedChanged(TicketRowViewModel? value)
    {
        // These invoice members have no generated notification on Selected, so they are raised by
        // hand on every selection change.
        OnPropertyChanged(nameof(CanInvoiceSelected));
        OnPropertyChanged(nameof(InvoiceHint));
        InvoiceTicketCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// InvoiceTicketCommand also depends on IsBusy and is not listed in the IsBusy attribute.
    /// </summary>
    partial void OnIsBusyChanged(bool value) => InvoiceTicketCommand.NotifyCanExecuteChanged();

    partial void OnSearchTextChanged(string value)
    {
        // A search change applies to both lists, the local one and the venue one, keeping each
        // one's current selection where possible.
        Refilter(Selected?.Stored.SaleId);
        RefilterVenue(SelectedVenue?.Order.Id);
    }

    public async Task OnNavigatedToAsync() => await LoadAsync(null);

    /// <summary>Recarga el día; conserva la selección si no se indica otra venta.</summary>
    [RelayCommand]
    public Task LoadAsync(string? selectSaleId = null) =>
        ReloadTicketsAsync(selectSaleId ?? Selected?.Stored.SaleId);

    /// <summary>Selecciona un ticket y pinta su detalle: líneas, descuento, total, pagos y lo que rectifica.</summary>
    public void Select(TicketRowViewModel row)
    {
        ArgumentNullException.ThrowIfNull(row);

        foreach (var ticket in Tickets)
            ticket.IsSelected = ticket == row;

        Selected = row;

        var sale = row.Stored.ToSale();
        // A refund is labelled "Abono" whatever its invoice type. Otherwise, full invoices show
        // "Factura" and simplified ones "Ticket".
        DetailTitle = (row.IsRefund ? "Abono" : sale.Invoice.Type == InvoiceType.F1 ? "Factura" : "Ticket")
            + " " + sale.Invoice.Number;
        DetailSubtitle = $"{row.TimeText} · {OrderTypeText(sale.OrderType)} · {row.SyncText}"
            + (row.Stored.PrintCount > 0 ? $" · impreso {row.Stored.PrintCount}×" : " · sin imprimir");
        RejectionText = row.IsRejected
            ? "Rechazada por el servidor: " + (row.Stored.LastErrorMessage ?? row.Stored.LastErrorCode)
            : null;

        DetailLines.Clear();
        foreach (var line in sale.Lines)
        {
            var modifiers = line.Modifiers.Count > 0
                ? " (" + string.Join(", ", line.Modifiers.Select(m => m.Name)) + ")"
                : string.Empty;

            // Quantities are shown as absolute values, so refund lines with negative quantities
            // still read as positive counts.
            DetailLines.Add(new SummaryRow(
                $"{Math.Abs(line.Quantity)} × {line.Name}{modifiers}",
                Money.FromCents(line.TotalCents).ToDisplayString(),
                false));
        }

        DetailTotals.Clear();

        if (sale.DiscountCents != 0)
            DetailTotals.Add(new SummaryRow("Descuento", "−" + Money.FromCents(Math.Abs(sale.DiscountCents)).ToDisplayString(), false));

        DetailTotals.Add(new SummaryRow("Total", Money.FromCents(sale.TotalCents).ToDisplayString(), true));

        foreach (var payment in sale.Payments)
        {
            // Tendered and change are shown only when the payment has a tendered amount. A missing
            // change value is shown as zero.
            var tendered = payment.TenderedCents is { } given
                ? $" (entregado {Money.FromCents(given)}, cambio {Money.FromCents(payment.ChangeCents ?? 0)})"
                : string.Empty;

            DetailTotals.Add(new SummaryRow(
                SplitPartViewModel.MethodLabel(payment.Method) + tendered,
                Money.FromCents(payment.AmountCents).ToDisplayString(),
                false));
        }

        if (sale.Invoice.Rectifies is { } rectifies)
            DetailTotals.Add(new SummaryRow("Rectifica", rectifies.Number, false));
    }

    private bool CanReprint() => Selected is not null && !IsBusy;

    /// <summary>Imprime el ticket; si ya se había impreso, como copia.</summary>
    [RelayCommand(CanExecute = nameof(CanReprint))]
    private async Task ReprintAsync()
    {
        var row = Selected!;
        IsBusy = true;

        try
        {
            // Printing is marked as a copy once the ticket has been printed at least once.
            var print = await _checkout.PrintSaleAsync(row.Stored.SaleId, row.Stored.PrintCount > 0);
            _overlay.Toast(print.Ok ? "Ticket " + row.Number + " impreso" : "No se pudo imprimir: " + print.Error,
                print.Ok ? ToastKind.Success : ToastKind.Warning);

            // The list is reloaded so the row shows the updated print count. The same ticket stays
            // selected.
            await LoadAsync(row.Stored.SaleId);
        }
        finally
        {
            IsBusy = false;
        }
    }

    public static string OrderTypeText(SaleOrderType type) => type switch
    {
        SaleOrderType.Table => "Mesa",
        SaleOrderType.Takeaway => "Para llevar",
        SaleOrderType.Delivery => "A domicilio",
        _ => "Mostrador",
    };

    // ------------------------------------------------------------------
    //  Día, búsqueda y filtros de este terminal
    // ------------------------------------------------------------------

    [RelayCommand]
    private Task PreviousDayAsync()
    {
        SelectedDay = SelectedDay.AddDays(-1);
        return ReloadTicketsAsync(null);
    }

    /// <summary>
    /// Forward navigation is allowed only while the selected day is before today.
    /// </summary>
    private bool CanGoForward() => SelectedDay < Today;

    [RelayCommand(CanExecute = nameof(CanGoForward))]
    private Task NextDayAsync()
    {
        SelectedDay = SelectedDay.AddDays(1);
        return ReloadTicketsAsync(null);
    }

    [RelayCommand(CanExecute = nameof(CanGoForward))]
    private Task TodayAsync()
    {
        SelectedDay = Today;
        return ReloadTicketsAsync(null);
    }

    /// <summary>Abre un día concreto; uno futuro se queda en hoy.</summary>
    public Task ShowDayAsync(DateOnly day)
    {
        // A future day is clamped to today. Past days are accepted as given.
        SelectedDay = day > Today ? Today : day;
        return ReloadTicketsAsync(null);
    }

    [RelayCommand]
    private void ClearSearch() => SearchText = string.Empty;

    public void ApplyFilter(TicketStatusFilter filter)
    {
        _filter = filter;
        foreach (var candidate in Filters)
            candidate.IsSelected = candidate.Filter == filter;

        OnPropertyChanged(nameof(StatusFilter));
        Refilter(Selected?.Stored.SaleId);
    }

    private async Task ReloadTicketsAsync(string? keepSaleId)
    {
        var day = await _sales.ListByLocalDayAsync(SelectedDay);

        // Only sales (not refunds) can have refunds against them, so only their ids are used to
        // look up issued refunds.
        var originalIds = day.Where(s => s.Kind == SaleKind.Sale).Select(s => s.SaleId).ToList();
        var refunds = (await _sales.ListRefundsOfAsync(originalIds)).Select(r => r.ToSale()).ToList();
        // Refunds without an original sale id are dropped. The rest are grouped by the sale they
        // rectify, using ordinal id comparison.
        var byOriginal = refunds
            .Where(r => r.OriginalSaleId is not null)
            .GroupBy(r => r.OriginalSaleId!, StringComparer.Ordinal)
            .ToDictionary(g => g.Key, g => g.ToList(), StringComparer.Ordinal);

        _dayRows = day.Select(s =>
        {
            // A sale with refunds gets a ledger to set its fully and partially refunded flags.
            // Every other row is built as not refunded.
            if (s.Kind == SaleKind.Sale && byOriginal.TryGetValue(s.SaleId, out var issued))
            {
                var ledger = RefundLedger.Of(s.ToSale(), issued);
                return new TicketRowViewModel(s, ledger.IsFullyRefunded, Select)
                {
                    IsPartiallyRefunded = ledger.IsPartiallyRefunded,
                };
            }

            return new TicketRowViewModel(s, false, Select);
        }).ToList();

        // Rejected sales are listed regardless of SelectedDay, newest chain sequence first. They
        // are shown only under the Rejected filter (see SourceFor).
        var rejected = await _sales.ListRejectedAsync();
        _rejectedRows = rejected
            .OrderByDescending(s => s.ChainSequence)
            .Select(s => new TicketRowViewModel(s, false, Select))
            .ToList();

        // The list is refiltered before the venue reload, so the local list is updated even if the
        // server call is slow or fails.
        Refilter(keepSaleId);

        // In venue scope, changing the day must also reload the server's orders for that day.
        if (IsVenueScope)
            await LoadVenueAsync();
    }

    private List<TicketRowViewModel> SourceFor(TicketStatusFilter filter) =>
        filter == TicketStatusFilter.Rejected ? _rejectedRows : _dayRows;

    /// <summary>El filtro de estado activo y la búsqueda: solo dígitos buscan el número del ticket.</summary>
    private bool Matches(TicketRowViewModel row)
    {
        var inFilter = _filter switch
        {
            TicketStatusFilter.Charged => !row.IsRefund && !row.IsRefunded,
            TicketStatusFilter.Refunded => row.IsRefund || row.IsRefunded || row.IsPartiallyRefunded,
            TicketStatusFilter.PendingSync => row.IsPendingSync,
            TicketStatusFilter.Rejected => row.IsRejected,
            _ => true,
        };

        if (!inFilter)
            return false;

        var query = SearchText?.Trim() ?? string.Empty;
        if (query.Length == 0)
            return true;

        var number = row.Stored.InvoiceNumber;
        if (query.All(char.IsAsciiDigit))
            return number[(number.LastIndexOf('-') + 1)..].TrimStart('0') == query.TrimStart('0')
                || number.EndsWith(query, StringComparison.Ordinal);

        return number.Contains(query, StringComparison.OrdinalIgnoreCase);
    }

    private void Refilter(string? keepSaleId)
    {
        // Cada filtro cuenta lo que mostraría él con la búsqueda actual.
        foreach (var filter in Filters)
        {
            // Matches reads the _filter field, so each filter is swapped in for a moment to count
            // its own rows under the current search. The saved value must be put back before the
            // next step, or the shown list would use the last filter in the loop.
            var current = _filter;
            _filter = filter.Filter;
            filter.Count = SourceFor(filter.Filter).Count(Matches);
            _filter = current;
        }

        var shown = SourceFor(_filter).Where(Matches).ToList();

        Tickets.Clear();
        foreach (var row in shown)
            Tickets.Add(row);

        IsEmpty = Tickets.Count == 0;
        // The empty message depends on whether the day has no tickets at all or only the search
        // and filter hide them. The Rejected filter has its own message because it does not use
        // the day's rows.
        EmptyText = _filter == TicketStatusFilter.Rejected
            ? "No hay ventas rechazadas por el servidor."
            : _dayRows.Count == 0
                ? IsToday ? "Todavía no hay tickets hoy en este equipo." : "No hay tickets de este día en este equipo."
                : "Ningún ticket coincide con la búsqueda o el filtro.";

        var sales = shown.Where(r => !r.IsRefund).ToList();
        var refunds = shown.Where(r => r.IsRefund).ToList();
        var sold = sales.Sum(r => r.Stored.TotalCents);
        var returned = refunds.Sum(r => r.Stored.TotalCents);

        CountText = sales.Count.ToString(CultureInfo.InvariantCulture) + " ticket" + (sales.Count == 1 ? string.Empty : "s")
            + (refunds.Count > 0
                ? " · " + refunds.Count.ToString(CultureInfo.InvariantCulture) + " abono" + (refunds.Count == 1 ? string.Empty : "s")
                : string.Empty);
        SalesTotalText = Money.FromCents(sold).ToDisplayString();
        // Refund totals are stored negative, so they are negated for display behind a "−" sign.
        // Zero gets no sign. With sold = 1200 and returned = −350, the net is 1200 + (−350) = 850
        // cents.
        RefundsTotalText = returned == 0 ? Money.FromCents(0).ToDisplayString() : "−" + Money.FromCents(-returned).ToDisplayString();
        // The net is a plain sum because refunds already carry their negative sign.
        NetTotalText = Money.FromCents(sold + returned).ToDisplayString();

        // The previous selection is kept if it is still visible; otherwise the first row is
        // selected. With no rows, the selection and detail are cleared.
        var next = Tickets.FirstOrDefault(t => t.Stored.SaleId == keepSaleId) ?? Tickets.FirstOrDefault();
        if (next is not null)
        {
            Select(next);
            return;
        }

        Selected = null;
        DetailLines.Clear();
        DetailTotals.Clear();
    }

    // ------------------------------------------------------------------
    //  Este terminal / todo el local
    // ------------------------------------------------------------------

    /// <summary>Están en «este terminal»: la lista es la local.</summary>
    public bool IsTerminalScope => !IsVenueScope;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsTerminalScope))]
    public partial bool IsVenueScope { get; private set; }

    /// <summary>Siempre disponible: el permiso se comprueba al cargar la vista de todo el local.</summary>
    public bool CanShowAllVenue => true;

    /// <summary>«Todo el local»: lo de los demás terminales y canales, no solo lo de este equipo.</summary>
    public string AllVenueText => "Todo el local";

    /// <summary>Los pedidos del día según el <b>servidor</b>, sin filtrar; la búsqueda y los filtros se aplican en local.</summary>
    private List<VenueOrderRowViewModel> _venueRows = [];

    /// <summary>El mensaje del estado vacío de la vista de todo el local.</summary>
    [ObservableProperty]
    public partial string VenueEmptyText { get; private set; } = "No hay pedidos de este día en el local.";

    public ObservableCollection<VenueOrderRowViewModel> VenueOrders { get; } = [];

    private IReadOnlyList<VenueFilterViewModel>? _venueStatusFilters;

    /// <summary>Los filtros de estado de la vista de todo el local; <see cref="VenueStatus"/> indica el activo.</summary>
    public IReadOnlyList<VenueFilterViewModel> VenueStatusFilters => _venueStatusFilters ??=
    [
        new VenueFilterViewModel(VenueStatusFilter.All, "Todos", ApplyVenueFilter) { IsSelected = true },
        new VenueFilterViewModel(VenueStatusFilter.Paid, "Cobrados", ApplyVenueFilter),
        new VenueFilterViewModel(VenueStatusFilter.Unpaid, "Sin cobrar", ApplyVenueFilter),
        new VenueFilterViewModel(VenueStatusFilter.Cancelled, "Anulados y abonos", ApplyVenueFilter),
        new VenueFilterViewModel(VenueStatusFilter.Invoiced, "Con factura", ApplyVenueFilter),
    ];

    private IReadOnlyList<VenueFilterViewModel>? _venueChannelFilters;

    /// <summary>Los filtros de canal de la vista de todo el local; <see cref="VenueChannel"/> indica el activo.</summary>
    public IReadOnlyList<VenueFilterViewModel> VenueChannelFilters => _venueChannelFilters ??=
    [
        new VenueFilterViewModel(VenueChannelFilter.All, "Todos los canales", ApplyVenueFilter) { IsSelected = true },
        new VenueFilterViewModel(VenueChannelFilter.Tpv, "TPV", ApplyVenueFilter),
        new VenueFilterViewModel(VenueChannelFilter.Comandero, "Comandero", ApplyVenueFilter),
        new VenueFilterViewModel(VenueChannelFilter.Online, "Web / QR", ApplyVenueFilter),
        new VenueFilterViewModel(VenueChannelFilter.Delivery, "A domicilio", ApplyVenueFilter),
        new VenueFilterViewModel(VenueChannelFilter.WhatsApp, "WhatsApp", ApplyVenueFilter),
    ];

    private VenueStatusFilter _venueStatus;

    /// <summary>Filtro de estado de la vista de todo el local.</summary>
    public VenueStatusFilter VenueStatus => _venueStatus;

    private VenueChannelFilter _venueChannel;

    /// <summary>Filtro de canal de la vista de todo el local.</summary>
    public VenueChannelFilter VenueChannel => _venueChannel;

    /// <summary>Selecciona un filtro de todo el local, sea de estado o de canal.</summary>
    public void ApplyVenueFilter(VenueFilterViewModel filter)
    {
        ArgumentNullException.ThrowIfNull(filter);

        if (filter.IsChannel)
        {
            _venueChannel = filter.Channel;
            foreach (var candidate in VenueChannelFilters)
                candidate.IsSelected = candidate.Channel == _venueChannel;

            OnPropertyChanged(nameof(VenueChannel));
        }
        else
        {
            _venueStatus = filter.Status;
            foreach (var candidate in VenueStatusFilters)
                candidate.IsSelected = candidate.Status == _venueStatus;

            OnPropertyChanged(nameof(VenueStatus));
        }

        RefilterVenue(SelectedVenue?.Order.Id);
    }

    /// <summary>Selecciona un filtro de estado por su valor.</summary>
    public void ApplyVenueFilter(VenueStatusFilter status) =>
        ApplyVenueFilter(VenueStatusFilters.First(f => f.Status == status));

    /// <summary>Selecciona un filtro de canal por su valor.</summary>
    public void ApplyVenueFilter(VenueChannelFilter channel) =>
        ApplyVenueFilter(VenueChannelFilters.First(f => f.Channel == channel));

    /// <summary>
    /// Los dos filtros combinan por Y: estado y canal a la vez, ninguno modifica al otro.
    /// </summary>
    private static bool MatchesStatus(VenueOrderRowViewModel row, VenueStatusFilter status) => status switch
    {
        VenueStatusFilter.Paid => row.Order.IsPaid && !row.IsCancelled && !row.IsRefund,
        VenueStatusFilter.Unpaid => row.IsUnpaid,
        VenueStatusFilter.Cancelled => row.IsCancelled || row.IsRefund || row.HasPartialRefund,
        VenueStatusFilter.Invoiced => row.HasCompleteInvoice,
        _ => true,
    };

    private static bool MatchesChannel(VenueOrderRowViewModel row, VenueChannelFilter channel) => channel switch
    {
        // Lo cobrado en un TPV llega con origen POS o TPV_WEB.
        VenueChannelFilter.Tpv => row.Order.Channel is "POS" or "TPV_WEB",
        VenueChannelFilter.Comandero => row.Order.Channel == "COMANDERO",
        VenueChannelFilter.Online => row.Order.Channel == "ONLINE",
        VenueChannelFilter.WhatsApp => row.Order.Channel == "WHATSAPP",
        // El WhatsApp recoge también a domicilio, pero eso lo dice el tipo del pedido, no el canal.
        VenueChannelFilter.Delivery => string.Equals(row.Order.Type, "DELIVERY", StringComparison.OrdinalIgnoreCase),
        _ => true,
    };

    [ObservableProperty]
    [NotifyPropertyChangedFor(
        nameof(HasVenueSelection), nameof(VenueHint), nameof(CanCopyVenue), nameof(CanInvoiceVenue),
        nameof(CanCancelVenue), nameof(CanRefundVenueLine), nameof(CancelVenueText))]
    public partial VenueOrderRowViewModel? SelectedVenue { get; private set; }

    public bool HasVenueSelection => SelectedVenue is not null;

    /// <summary>
    /// Detalle del pedido seleccionado de todo el local: sus líneas y, aparte, descuento, propina, total,
    /// lo abonado, estado, pago, factura, teléfono y notas.
    /// </summary>
    public ObservableCollection<SummaryRow> VenueDetailLines { get; } = [];

    public ObservableCollection<SummaryRow> VenueDetailInfo { get; } = [];

    [ObservableProperty]
    public partial bool IsVenueLoading { get; private set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasVenueError))]
    public partial string? VenueError { get; private set; }

    public bool HasVenueError => VenueError is not null;

    /// <summary>Sin filas ni error: la vista de todo el local muestra su estado vacío.</summary>
    [ObservableProperty]
    public partial bool IsVenueEmpty { get; private set; }

    [ObservableProperty]
    public partial string VenueCountText { get; private set; } = string.Empty;

    [ObservableProperty]
    public partial string VenueSalesText { get; private set; } = string.Empty;

    [ObservableProperty]
    public partial string VenueRefundsText { get; private set; } = string.Empty;

    [ObservableProperty]
    public partial string VenueNetText { get; private set; } = string.Empty;

    private bool IsOnline => _sync.Current.Connection == ConnectionState.Online;

    /// <summary>El pedido seleccionado no es una venta de un TPV: se gestiona en el servidor desde aquí.</summary>
    private bool IsServerSide => SelectedVenue?.Order is { IsTerminalSale: false };

    /// <summary>Se puede copiar un pedido con factura o ya cobrado.</summary>
    public bool CanCopyVenue =>
        SelectedVenue is { Order.Invoice: not null } or { Order.IsPaid: true };

    public bool CanInvoiceVenue =>
        IsServerSide && SelectedVenue is { Order.IsPaid: true, IsCancelled: false, IsRefund: false }
        && !SelectedVenue.HasCompleteInvoice;

    public bool CanCancelVenue =>
        IsServerSide && SelectedVenue is { IsCancelled: false, IsRefund: false };

    public bool CanRefundVenueLine =>
        IsServerSide
        && SelectedVenue is { Order.IsPaid: true, IsCancelled: false, IsRefund: false }
        && SelectedVenue.RefundableLines is { Count: > 0 };

    public string CancelVenueText => SelectedVenue?.Order.IsPaid == true ? "Devolver pedido" : "Anular pedido";

    /// <summary>Por qué el pedido seleccionado no se gestiona desde aquí, si es el caso.</summary>
    public string? VenueHint => SelectedVenue switch
    {
        null => null,
        { Order.IsTerminalSale: true } row => row.IsThisTerminal
            ? "Venta de este TPV: ábrela en «Este terminal» para reimprimir el original, abonarla o facturarla."
            : "Venta del TPV «" + (row.Order.TerminalName ?? "otro terminal") + "»: se abona o se factura desde ese terminal.",
        { IsCancelled: true } => "Pedido anulado o devuelto.",
        _ => null,
    };

    [RelayCommand]
    private async Task ShowTerminalScopeAsync()
    {
        // Staying in terminal scope does nothing, which avoids a needless reload.
        if (!IsVenueScope) return;

        IsVenueScope = false;
        await ReloadTicketsAsync(Selected?.Stored.SaleId);
    }

    [RelayCommand]
    private async Task ShowVenueScopeAsync()
    {
        IsVenueScope = true;
        await LoadVenueAsync();
    }

    /// <summary>Descarga los pedidos del día del servidor.</summary>
    public async Task LoadVenueAsync()
    {
        // The current venue selection is captured before reloading, so the same order can be
        // selected again afterwards.
        var keep = SelectedVenue?.Order.Id;

        // Without the permission, the list is emptied and the reason is shown as the error. No
        // server call is made.
        if (!_session.Can(TpvAction.ViewOrders))
        {
            SetVenueRows([], "No tienes permiso para ver los pedidos del local. "
                + UserText.MissingPermission(TpvAction.ViewOrders));
            return;
        }

        // Offline, the server is not called at all, and the list is emptied with an explanation.
        if (!IsOnline)
        {
            SetVenueRows([], "Sin conexión: el historial de todo el local necesita conexión con el servidor. "
                + "Los tickets de este equipo siguen en «Este terminal».");
            return;
        }

        IsVenueLoading = true;

        try
        {
            var res = await _server.GetHistoryAsync(SelectedDay);
            _venueRows = res.Orders.Select(o => new VenueOrderRowViewModel(o, SelectVenue)).ToList();

            // Un día sin pedidos no es un fallo.
            VenueError = null;
            // A successful load clears any earlier error before refiltering, so an empty day shows
            // the empty state, not an error.
            RefilterVenue(keep);
        }
        catch (PosApiException ex)
        {
            // An uncertain failure (no response) gets a generic message. Other API errors are
            // described by OrderActionMessages.
            SetVenueRows([], ex.IsUncertain
                ? "Sin respuesta del servidor: no se puede ver el historial de todo el local ahora. "
                    + "Los tickets de este equipo siguen en «Este terminal»."
                : "No se pudo leer el historial del local: " + OrderActionMessages.Describe(ex));
        }
        finally
        {
            IsVenueLoading = false;
        }
    }

    private void SetVenueRows(List<VenueOrderRowViewModel> rows, string? error)
    {
        _venueRows = rows;
        VenueError = error;
        // Selection is not kept when rows are replaced this way; the first row, if any, is
        // selected.
        RefilterVenue(null);
    }

    /// <summary>
    /// La búsqueda en la vista de todo el local: solo dígitos buscan el número de pedido o el final del
    /// número de factura; el resto se busca en el título, el cliente, el usuario del TPV y la factura.
    /// </summary>
    private bool MatchesVenue(VenueOrderRowViewModel row)
    {
        var query = SearchText?.Trim() ?? string.Empty;
        if (query.Length == 0)
            return true;

        // A digits-only query matches any part of the order number, or the end of the invoice
        // number.
        if (query.All(char.IsAsciiDigit))
            return row.Order.OrderNumber.ToString(CultureInfo.InvariantCulture).Contains(query, StringComparison.Ordinal)
                || (row.Order.Invoice?.Number.EndsWith(query, StringComparison.Ordinal) ?? false);

        return TextSearch.Matches(
            string.Join(' ', row.Title, row.Order.CustomerName, row.Order.TpvUserName, row.Order.Invoice?.Number),
            query);
    }

    private void RefilterVenue(string? keepId)
    {
        var filtered = _venueRows.Where(MatchesVenue).ToList();

        // El contador de cada uno enseña lo que mostraría él con el otro filtro activo: combinan por Y,
        // así que los de estado cuentan dentro del canal elegido y los de canal dentro del estado elegido.
        foreach (var filter in VenueStatusFilters)
            filter.Count = filtered.Count(r => MatchesChannel(r, _venueChannel) && MatchesStatus(r, filter.Status));

        foreach (var filter in VenueChannelFilters)
            filter.Count = filtered.Count(r => MatchesStatus(r, _venueStatus) && MatchesChannel(r, filter.Channel));

        var shown = filtered.Where(r => MatchesStatus(r, _venueStatus) && MatchesChannel(r, _venueChannel)).ToList();

        VenueOrders.Clear();
        foreach (var row in shown)
            VenueOrders.Add(row);

        // The empty state is shown only when there is no error, so an error message and an empty
        // message never appear together.
        IsVenueEmpty = VenueOrders.Count == 0 && VenueError is null;

        VenueEmptyText = _venueRows.Count == 0
            ? "No hay pedidos de este día en el local."
            : "Ningún pedido coincide con la búsqueda o el filtro.";

        // Los abonos se suman aparte, con su signo; el neto es la suma de ventas y abonos.
        var sales = shown.Where(r => r.Order.IsPaid && !r.IsRefund && r.Order.Status != "CANCELLED").ToList();
        var refunds = shown.Where(r => r.IsRefund).ToList();
        var sold = sales.Sum(r => r.Order.TotalCents);
        var returned = refunds.Sum(r => r.Order.TotalCents);
        var unpaid = shown.Count(r => r.IsUnpaid);

        VenueCountText = shown.Count + " pedido" + (shown.Count == 1 ? string.Empty : "s")
            + (unpaid > 0 ? " · " + unpaid + " sin cobrar" : string.Empty);
        VenueSalesText = Money.FromCents(sold).ToDisplayString();
        VenueRefundsText = returned == 0 ? Money.FromCents(0).ToDisplayString() : "−" + Money.FromCents(-returned).ToDisplayString();
        // As in the local list: refunds are negative, so sold + returned is the net. For example,
        // 5000 + (−800) = 4200 cents.
        VenueNetText = Money.FromCents(sold + returned).ToDisplayString();

        var next = VenueOrders.FirstOrDefault(o => o.Order.Id == keepId) ?? VenueOrders.FirstOrDefault();
        // The previous order is selected again if it is still shown; otherwise the first order is
        // selected.
        if (next is not null)
            SelectVenue(next);
        else
        {
            // Sin pedidos que mostrar no queda nada seleccionado ni detalle de un pedido anterior.
            SelectedVenue = null;
            VenueDetailLines.Clear();
            VenueDetailInfo.Clear();
        }
    }

    /// <summary>
    /// Pinta el detalle de un pedido de todo el local. El teléfono y las notas se omiten cuando no hay nada.
    /// </summary>
    public void SelectVenue(VenueOrderRowViewModel row)
    {
        ArgumentNullException.ThrowIfNull(row);

        foreach (var candidate in VenueOrders)
            candidate.IsSelected = candidate == row;

        SelectedVenue = row;

        VenueDetailLines.Clear();
        foreach (var line in row.Order.Lines)
        {
            var modifiers = line.Modifiers.Count > 0
                ? " (" + string.Join(", ", line.Modifiers.Select(m => m.Name)) + ")"
                : string.Empty;

            var notes = string.IsNullOrWhiteSpace(line.Notes) ? string.Empty : " · " + line.Notes;
            var refunded = line.IsPartiallyRefunded
                ? " · " + line.RefundedQuantity.ToString(CultureInfo.InvariantCulture) + " abonada" + (line.RefundedQuantity == 1 ? string.Empty : "s")
                : string.Empty;
            // A fully refunded line shows "Abonada" instead of its amount, unless the whole order
            // is cancelled.
            var amount = line.IsFullyRefunded && !row.IsCancelled ? "Abonada" : Money.FromCents(line.TotalCents).ToDisplayString();
            VenueDetailLines.Add(new SummaryRow(
                $"{Math.Abs(line.Quantity)} × {line.Name}{modifiers}{notes}{refunded}",
                amount,
                false));
        }

        VenueDetailInfo.Clear();
        var order = row.Order;

        if (order.DiscountCents != 0)
            VenueDetailInfo.Add(new SummaryRow("Descuento", "−" + Money.FromCents(Math.Abs(order.DiscountCents)).ToDisplayString(), false));

        if (order.TipCents != 0)
            VenueDetailInfo.Add(new SummaryRow("Propina", Money.FromCents(order.TipCents).ToDisplayString(), false));

        VenueDetailInfo.Add(new SummaryRow("Total", row.TotalText, true));

        // Lo que ya se abonó de este pedido.
        if (order.RefundedCents > 0 && !row.IsRefund)
            VenueDetailInfo.Add(new SummaryRow("Abonado", "−" + Money.FromCents(order.RefundedCents).ToDisplayString(), false));

        VenueDetailInfo.Add(new SummaryRow("Estado", row.StatusText, false));
        VenueDetailInfo.Add(new SummaryRow("Pago", row.PaymentText, false));

        if (row.InvoiceText is not null)
            VenueDetailInfo.Add(new SummaryRow("Factura", row.InvoiceText, false));

        if (!string.IsNullOrWhiteSpace(order.CustomerPhone))
            VenueDetailInfo.Add(new SummaryRow("Teléfono", order.CustomerPhone, false));

        if (!string.IsNullOrWhiteSpace(order.Notes))
            VenueDetailInfo.Add(new SummaryRow("Notas", order.Notes, false));
    }

    [RelayCommand]
    private async Task CopyVenueAsync()
    {
        if (SelectedVenue is not null)
            await _actions.PrintCopyAsync(ServerOrderRef.From(SelectedVenue.Order));
    }

    /// <summary>Factura un pedido del local; si el pedido tiene cliente, lo propone.</summary>
    [RelayCommand]
    private async Task InvoiceVenueAsync()
    {
        if (SelectedVenue is not { } row)
            return;

        // A customer is proposed only if the order has a name or a customer id. Otherwise the
        // invoice dialog starts empty.
        var customer = !string.IsNullOrWhiteSpace(row.Order.CustomerName) || row.Order.CustomerId is not null
            ? new TicketCustomer
            {
                CustomerId = row.Order.CustomerId,
                Name = row.Order.CustomerName,
                Phone = row.Order.CustomerPhone,
            }
            : null;

        // The venue list is reloaded only when invoicing returned a result.
        if (await _actions.InvoiceAsync(ServerOrderRef.From(row.Order), customer) is not null)
            await LoadVenueAsync();
    }

    [RelayCommand]
    private async Task CancelVenueAsync()
    {
        if (SelectedVenue is null) return;

        await _actions.CancelOrderAsync(ServerOrderRef.From(SelectedVenue.Order), null);
        // The list is reloaded after a cancel attempt whatever its outcome, so the order's state
        // reflects the server.
        await LoadVenueAsync();
    }

    /// <summary>Abona una línea; si el pedido tiene varias, pregunta cuál.</summary>
    [RelayCommand]
    private async Task RefundVenueLineAsync()
    {
        if (SelectedVenue is not { } row)
            return;

        var lines = row.RefundableLines;
        if (lines.Count == 0)
            return;

        string? pick;
        // With a single refundable line, the choice dialog is skipped.
        if (lines.Count == 1)
            pick = lines[0].Id;
        else
        {
            var options = lines.Select(l => new ChoiceOption(
                l.Id,
                $"{l.Quantity} × {l.Name}",
                l.IsPartiallyRefunded
                    ? Money.FromCents(l.TotalCents).ToDisplayString() + " · quedan "
                        + (l.Quantity - l.RefundedQuantity).ToString(CultureInfo.InvariantCulture)
                    : Money.FromCents(l.TotalCents).ToDisplayString(),
                ChoiceKind.Neutral)).ToList();

            pick = await _overlay.ShowAsync(new ChoiceDialogViewModel(
                "Abonar una línea · pedido " + row.NumberText,
                "Se abona con su parte del descuento; después eliges cuántas unidades.",
                options,
                "Cancelar"));
        }

        if (pick is null)
            return;

        // The chosen id is looked up again; an id that matches no line ends the flow.
        var line = lines.FirstOrDefault(l => l.Id == pick);
        if (line is null)
            return;

        // Remaining units are the line's quantity minus what was already refunded. For example, 3
        // − 1 = 2.
        var remaining = line.Quantity - line.RefundedQuantity;

        // Siempre se pregunta cuántas unidades, también si solo queda una por abonar.
        var picked = await _actions.PickRefundUnitsAsync(line.Name, line.Quantity, remaining);
        // A cancelled unit picker (null) stops before anything is sent.
        if (picked is not { } units)
            return;

        await _actions.CancelLineAsync(
            ServerOrderRef.From(row.Order), line.Id, line.Name, units, null, line.Quantity);

        await LoadVenueAsync();
    }

    // ------------------------------------------------------------------
    //  Facturar un ticket
    // ------------------------------------------------------------------

    /// <summary>
    /// ¿Se puede facturar este ticket? Un ticket simplificado se anula con su abono y se emite una factura
    /// completa. No si ya está facturado, abonado o es un abono, ni si su total no es positivo.
    /// </summary>
    private static bool IsInvoiceable(TicketRowViewModel row) =>
        !row.IsRefund && !row.IsRefunded && !row.IsPartiallyRefunded
        && row.Stored.InvoiceType == InvoiceType.F2
        && row.Stored.InvoicedByNumber is null
        && row.Stored.TotalCents > 0;

    public bool CanInvoice => _session.Can(TpvAction.RefundOrder);

    /// <summary>El ticket seleccionado se puede sustituir por una factura completa.</summary>
    public bool CanInvoiceSelected => Selected is not null && IsInvoiceable(Selected);

    /// <summary>
    /// Explica por qué un ticket ya no se factura: ya se facturó, o él mismo es la factura que sustituyó a otro.
    /// </summary>
    public string? InvoiceHint => Selected switch
    {
        { Stored.InvoicedByNumber: { } invoiced } => "Facturado en " + invoiced + " (el ticket quedó anulado con su abono).",
        { Stored.SubstitutesInvoiceNumber: { } gap } => "Factura en sustitución del ticket " + gap + ".",
        _ => null,
    };

    private bool CanStartInvoice() => Selected is { } row && IsInvoiceable(row) && !IsBusy;

    /// <summary>
    /// Pide autorización y los datos del cliente, anula el ticket con un abono y emite la factura completa.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanStartInvoice))]
    private async Task InvoiceTicketAsync()
    {
        var row = Selected;
        // Authorization comes first. Its approver id is then used for the customer options and for
        // issuing the invoice.
        if (row is null || !(await _actions.AuthorizeAsync([TpvAction.RefundOrder], "Factura",
                "Facturar un ticket lo anula con un abono.") is { } approverId))
            return;

        var customer = row.Stored.ToSale().Customer;
        // The sale's customer is offered in the dialog only when it is not empty.
        var presentation = customer is null
            ? null
            : new TicketCustomer
            {
                CustomerId = customer.CustomerId,
                Name = customer.Name,
                Phone = customer.Phone,
            };
        var dialog = new InvoiceRecipientDialogViewModel(
            "Factura del ticket " + row.Number + " · " + row.TotalText,
            "El ticket se anula con un abono y se emite una factura completa con los datos del cliente y las mismas líneas.",
            "Emitir factura",
            null,
            _invoiceCustomers.Options(approverId, presentation is { IsEmpty: false } ? presentation : null));

        if (await _overlay.ShowAsync(dialog) is not { } recipient)
            return;

        // Report runs only after the dialog was accepted.
        _invoiceCustomers.Report(dialog);

        IsBusy = true;

        try
        {
            TicketInvoiceResult? result;
            try
            {
                // The approver is passed as null when it is the current user. A distinct id is
                // passed only when someone else authorized the invoice.
                result = await _checkout.InvoiceTicketAsync(
                    row.Stored.SaleId, recipient, approverId == _session.CurrentUser?.Id ? null : approverId, dialog.SavedCustomer?.CustomerId);
            }
            catch (PosException ex)
            {
                // A PosException ends the flow with an alert. IsBusy is still reset by the outer
                // finally.
                await _overlay.AlertAsync("No se pudo facturar", ex.Message);
                return;
            }

            // A null result ends the flow silently, without printing or reloading.
            if (result is null)
                return;

            var number = result.Invoice.Sale.Invoice.Number;
            // The new invoice is printed as an original, not a copy.
            var print = await _checkout.PrintSaleAsync(result.Invoice.Sale.SaleId, copy: false);
            _overlay.Toast(print.Ok
                    ? $"Factura {number} emitida (ticket {row.Number} anulado con {result.Refund.Sale.Invoice.Number})"
                    : $"Factura {number} emitida. No se pudo imprimir: " + print.Error,
                print.Ok ? ToastKind.Success : ToastKind.Warning);

            // After reloading, the new invoice is selected.
            await LoadAsync(result.Invoice.Sale.SaleId);
        }
        finally
        {
            IsBusy = false;
        }
    }

    // ------------------------------------------------------------------
    //  Vista previa del ticket a reimprimir
    // ------------------------------------------------------------------

    /// <summary>La vista previa necesita el generador de la imagen y el catálogo.</summary>
    public bool CanPreview => _preview is not null && _catalog is not null;

    private void InitPreview(ITicketPreview? preview, ICatalogService? catalog)
    {
        _preview = preview;
        _catalog = catalog;
    }

    private bool CanPreviewSelected() => CanPreview && CanReprint();

    [RelayCommand(CanExecute = nameof(CanPreviewSelected))]
    private async Task PreviewAsync()
    {
        var row = Selected;
        // The preview services are checked again even though CanExecute required them, since the
        // command can be run directly.
        if (row is null || _preview is null || _catalog is null)
            return;

        // El catálogo se lee aquí; la imagen se genera fuera del hilo de la interfaz.
        var catalog = await _catalog.GetLocalAsync();
        // The preview cannot be built without the local catalog, so a warning is shown instead.
        if (catalog is null)
        {
            _overlay.Toast("Falta el catálogo (datos del restaurante) para la vista previa.", ToastKind.Warning);
            return;
        }

        // The preview carries the same copy flag that a reprint would use.
        var copy = row.Stored.PrintCount > 0;

        TicketPreview preview;
        try
        {
            // Generating the image runs on the thread pool. Any exception from it becomes a
            // warning toast instead of reaching the UI thread.
            preview = await Task.Run(() => _preview.PreviewSaleAsync(row.Stored, catalog, copy));
        }
        catch (Exception ex)
        {
            _overlay.Toast($"No se pudo preparar la vista previa: {ex.Message}", ToastKind.Warning);
            return;
        }

        // The dialog's result decides whether to print. ReprintCommand is checked again because
        // the selection or busy state may have changed while the dialog was open.
        if (await _overlay.ShowAsync(new TicketPreviewDialogViewModel(
                "Vista previa · " + row.Number,
                preview, copy ? "Imprimir copia" : "Imprimir"))
            && ReprintCommand.CanExecute(null))
            await ReprintCommand.ExecuteAsync(null);
    }

    /// <summary>La vista previa de un pedido de todo el local.</summary>
    [RelayCommand]
    private async Task PreviewVenueAsync()
    {
        if (SelectedVenue is not null)
            await _actions.PreviewCopyAsync(ServerOrderRef.From(SelectedVenue.Order));
    }

    // ------------------------------------------------------------------
    //  Abonar un ticket
    // ------------------------------------------------------------------

    /// <summary>
    /// Abona: emite una factura rectificativa del total o de algunas líneas y devuelve el dinero. Quien no
    /// tiene el permiso recibe un aviso en vez del diálogo.
    /// </summary>
    /// <remarks>
    /// Los abonos ya emitidos de ese ticket se vuelven a leer de la base antes de abrir el diálogo, para
    /// no abonar más de lo que queda.
    /// </remarks>
    private bool CanStartRefund() => Selected is { IsRefund: false, IsRefunded: false } && !IsBusy;

    [RelayCommand(CanExecute = nameof(CanStartRefund))]
    private async Task RefundAsync()
    {
        var row = Selected;

        // CanStartRefund does not check the permission, so the button stays enabled without it.
        // The permission is checked here instead, so the user gets an alert that explains what is
        // missing rather than a button that does nothing.
        if (!CanRefund)
        {
            await _overlay.AlertAsync("Abonar ticket",
                "No tienes permiso para abonar tickets. " + UserText.MissingPermission(TpvAction.RefundOrder));
            return;
        }

        IsBusy = true;

        try
        {
            var original = row!.Stored.ToSale();
            // Refunds already issued are read again from the store here, not taken from the row.
            // This way the ledger reflects refunds issued since the list was loaded.
            var issued = await _sales.ListRefundsOfAsync([original.SaleId]);
            var ledger = RefundLedger.Of(original, issued.Select(r => r.ToSale()).ToList());

            // A fully refunded ticket stops here, before any dialog opens.
            if (ledger.IsFullyRefunded)
            {
                await _overlay.AlertAsync("Abonar ticket", "Este ticket ya está abonado entero.");
                return;
            }

            var dialog = new RefundDialogViewModel(original, ledger, _session.RequireUser().Id);
            if (await _overlay.ShowAsync(dialog) is not { } selection)
                return;

            // "El importe total" is used only for a complete refund of a ticket that has no
            // earlier refunds. Any other case is described as "lo elegido".
            var what = selection.IsComplete && !ledger.HasRefunds ? "el importe total" : "lo elegido";

            // Sin motivo no se emite el abono.
            var reason = await _overlay.ShowAsync(new TextDialogViewModel(
                $"Abonar {row.Number} · {Money.FromCents(selection.TotalCents)}",
                $"Se emite una factura rectificativa por {what} y se devuelve {MethodText(selection.Method)}. No se puede deshacer.",
                "Emitir abono",
                null,
                [
                    "Error al cobrar",
                    "Devolución del cliente",
                    "Producto en mal estado",
                    "Pedido duplicado",
                ],
                true));

            // A cancelled reason dialog (null) ends the flow without issuing anything.
            if (reason is null)
                return;

            IssuedSale issuedSale;
            try
            {
                var draft = dialog.BuildDraft(reason);
                issuedSale = await _checkout.IssueLocalAsync(draft);
            }
            catch (PosException ex)
            {
                await _overlay.AlertAsync("No se pudo abonar", ex.Message);
                return;
            }

            if (issuedSale is null)
                return;

            var print = await _checkout.PrintSaleAsync(issuedSale.Sale.SaleId, copy: false);
            var number = issuedSale.Sale.Invoice.Number;
            // The issued refund's total is negative, so it is negated to show a positive amount in
            // the toast.
            var amount = Money.FromCents(-issuedSale.Sale.TotalCents);

            if (print.Ok)
                _overlay.Toast($"Abono {number} de {amount} emitido", ToastKind.Success);
            else
                _overlay.Toast($"Abono {number} emitido. No se pudo imprimir: {print.Error}", ToastKind.Warning);

            // Reloading with the new refund's id selects that refund in the list.
            await LoadAsync(issuedSale.Sale.SaleId);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Any method other than cash or card gets a generic wording.
    /// </summary>
    private static string MethodText(PaymentMethod method) => method switch
    {
        PaymentMethod.Cash => "en efectivo",
        PaymentMethod.Card => "con tarjeta",
        _ => "por otro medio",
    };
}
