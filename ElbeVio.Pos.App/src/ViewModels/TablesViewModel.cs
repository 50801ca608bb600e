using System.Collections.ObjectModel;
using ElbeVio.Pos.App.Controls;
using ElbeVio.Pos.App.Navigation;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Data.Storage;
using ElbeVio.Pos.Sync;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>
/// Cockpit de sala: las mesas de cada sala con su cuenta abierta y lo aparcado en ellas, y el
/// detalle de la mesa elegida. Las acciones sobre la cuenta son las de la venta
/// (<see cref="SaleViewModel"/>), que es quien abre la mesa en el ticket.
/// </summary>
public sealed partial class TablesViewModel : ViewModelBase, INavigationAware, ISectionPage
{
    private readonly ITableAccountsService _tables;
    private readonly ParkedTickets _parkedTickets;
    private readonly SaleViewModel _sale;
    private readonly INavigationService _navigation;
    private readonly PosPreferences _preferences;
    private readonly IOverlayService _overlay;
    private readonly PosSession _session;
    private readonly TimeProvider _clock;
    private TableFloor _floor = TableFloor.Empty;
    private IReadOnlyList<ParkedTicket> _parked = [];
    private IReadOnlyList<TableRoom> _rooms = [];
    private string? _roomId;

    public TablesViewModel(ITableAccountsService tables, ParkedTickets parked, SaleViewModel sale,
        INavigationService navigation, PosPreferences preferences, ISyncStatus sync, IUiDispatcher ui,
        TimeProvider clock, IOverlayService overlay, PosSession session)
    {
        _tables = tables;
        _parkedTickets = parked;
        _sale = sale;
        _navigation = navigation;
        _preferences = preferences;
        _overlay = overlay;
        _session = session;
        _clock = clock;

        // The events come from the sync thread; the floor is rebuilt on the UI thread.
        IsOnline = sync.Current.Connection == ConnectionState.Online;
        sync.Changed += (_, snapshot) => ui.Post(() => IsOnline = snapshot.Connection == ConnectionState.Online);
        tables.AccountsChanged += (_, _) => ui.Post(Rebuild);
        parked.Changed += (_, _) => ui.Post(() => _ = ReloadParkedAsync());
    }

    public PosSection Section => PosSection.Tables;

    public ObservableCollection<TableRoomViewModel> Rooms { get; } = [];

    /// <summary>Las mesas de la sala elegida, en su sitio del plano.</summary>
    public ObservableCollection<TableTileViewModel> FloorTables { get; } = [];

    /// <summary>Las mesas de la sala elegida en rejilla, por páginas.</summary>
    public FitPager<TableTileViewModel> TablePager { get; } =
        new(GridFit.ForTiles(preferredWidth: 118, baseHeight: 92, aspect: 0, maxColumns: 12, spacing: 12, minWidthFloor: 0, minHeightFloor: 0));

    public bool ShowRoomTabs => Rooms.Count > 1;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsReadOnly), nameof(ReadOnlyMessage), nameof(HasPendingSend), nameof(PendingSendMessage), nameof(CanEditAccount), nameof(CanFire), nameof(CanSendParked))]
    public partial bool IsOnline { get; private set; }

    /// <summary>Sin conexión las cuentas son la última copia: se ven, pero no se cambian.</summary>
    public bool IsReadOnly => !IsOnline;

    public string? ReadOnlyMessage => IsReadOnly
        ? "Sin conexión: las mesas son la última copia. Puedes abrir una mesa y aparcar lo nuevo en ella; cobrar y cambiar las cuentas necesita conexión."
        : null;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsPlanLayout), nameof(IsGridLayout))]
    public partial double RoomWidth { get; private set; }

    [ObservableProperty]
    public partial double RoomHeight { get; private set; }

    /// <summary>La sala trae sus mesas colocadas: se puede ver como plano.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsPlanLayout), nameof(IsGridLayout))]
    public partial bool HasFloorPlan { get; private set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsPlanLayout), nameof(IsGridLayout))]
    public partial bool IsEmpty { get; private set; } = true;

    /// <summary><see cref="TablesLayout.Grid"/> es el plano de la sala; <see cref="TablesLayout.List"/>, la rejilla.</summary>
    public bool IsPlanLayout => !IsEmpty && HasFloorPlan && _preferences.TablesLayout == TablesLayout.Grid;

    public bool IsGridLayout => !IsEmpty && !IsPlanLayout;

    [ObservableProperty]
    public partial string FreeLegend { get; private set; } = "Libre";

    [ObservableProperty]
    public partial string OccupiedLegend { get; private set; } = "Ocupada";

    [ObservableProperty]
    public partial string BillLegend { get; private set; } = "Pide la cuenta";

    [ObservableProperty]
    public partial string PendingLegend { get; private set; } = "Sin enviar";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasPendingSend), nameof(PendingSendMessage))]
    public partial int PendingTables { get; private set; }

    public bool HasPendingTables => PendingTables > 0;

    /// <summary>Con conexión, lo aparcado en las mesas ya se puede mandar a sus cuentas.</summary>
    public bool HasPendingSend => IsOnline && PendingTables > 0;

    public string? PendingSendMessage => HasPendingSend
        ? DisplayText.Count(PendingTables, "mesa tiene", "mesas tienen") + " lo aparcado sin enviar: elige la mesa y envíalo a su cuenta."
        : null;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSelection), nameof(HasOpenAccount), nameof(SelectedTableSubtitle), nameof(SelectedTableRounds),
        nameof(SelectedTableTotal), nameof(OpenTableLabel), nameof(ChargeLabel), nameof(FireLabel), nameof(CanFire), nameof(CanEditAccount),
        nameof(HasParkedItems), nameof(ParkedMessage), nameof(CanSendParked))]
    public partial TableTileViewModel? SelectedTable { get; private set; }

    public bool HasSelection => SelectedTable is not null;

    private OpenOrder? SelectedAccount => SelectedTable?.Account;

    public bool HasOpenAccount => SelectedAccount is not null;

    public string? SelectedTableSubtitle
    {
        get
        {
            if (SelectedTable is not { } table) return null;
            if (table.Account is not { } account) return table.StateText;
            var parts = new List<string> { $"Cuenta #{account.OrderNumber}" };
            if (AccountText.Guests(account.Guests) is { Length: > 0 } guests) parts.Add(guests);
            parts.Add("desde " + DisplayText.LocalTime(account.CreatedAt, _clock));
            if (!string.IsNullOrWhiteSpace(account.TpvUserName)) parts.Add(account.TpvUserName);
            return string.Join(" · ", parts);
        }
    }

    /// <summary>Las rondas de la cuenta con su estado en cocina, y los pases que esperan a marcharse.</summary>
    public IReadOnlyList<TableRoundRow> SelectedTableRounds
    {
        get
        {
            if (SelectedAccount is not { } account) return [];
            var rows = new List<TableRoundRow>();
            var meta = account.Rounds.GroupBy(r => r.Round).ToDictionary(g => g.Key, g => g.First());
            foreach (var round in account.Lines.GroupBy(l => l.Round).OrderBy(g => g.Key))
            {
                var (kitchen, when) = AccountText.Round(meta.GetValueOrDefault(round.Key), round, _clock);
                var items = DisplayText.Count(round.Sum(l => l.Quantity), "artículo", "artículos");
                rows.Add(new TableRoundRow($"Ronda {round.Key}{when} · {items}", AccountText.Kitchen(kitchen), kitchen is "NOT_SENT" or "PARTIAL"));
            }

            foreach (var course in (account.PendingCourses ?? []).Order())
            {
                rows.Add(new TableRoundRow(Courses.Plural(course), "En espera", true));
            }

            return rows;
        }
    }

    public string? SelectedTableTotal => SelectedTable is { HasAccount: true } table ? Money.FromCents(table.DueCents).ToDisplayString() : null;

    public string OpenTableLabel => HasOpenAccount ? "Pedir más" : "Abrir mesa";

    public string ChargeLabel => SelectedTableTotal is { } total ? "Cobrar " + total : "Cobrar";

    private int? NextCourse => SelectedAccount?.PendingCourses is { Count: > 0 } pending ? pending.Min() : null;

    public string FireLabel => NextCourse is { } course ? "Marchar " + Courses.Plural(course).ToLowerInvariant() : "Marchar";

    public bool CanFire => IsOnline && NextCourse is not null;

    public bool CanEditAccount => IsOnline && HasOpenAccount;

    private IReadOnlyList<ParkedTicket> SelectedParked => SelectedTable is { } table
        ? [.. _parked.Where(p => string.Equals(p.TableId, table.Id, StringComparison.Ordinal))]
        : [];

    public bool HasParkedItems => SelectedParked.Count > 0;

    public string? ParkedMessage
    {
        get
        {
            var parked = SelectedParked;
            if (parked.Count == 0) return null;
            return "Aparcado en este TPV sin enviar: " + DisplayText.Count(parked.Sum(p => p.ItemCount), "artículo", "artículos")
                + " · " + Money.FromCents(parked.Sum(p => p.TotalCents)).ToDisplayString();
        }
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanSendParked))]
    public partial bool IsSendingParked { get; private set; }

    public bool CanSendParked => IsOnline && HasParkedItems && !IsSendingParked;

    public async Task OnNavigatedToAsync()
    {
        await RefreshAsync();
    }

    [RelayCommand]
    private async Task RefreshAsync()
    {
        try
        {
            _floor = await _tables.GetFloorAsync();
            if (IsOnline) await _tables.RefreshAsync();
        }
        catch (PosApiException ex)
        {
            _overlay.Toast("No se pudieron actualizar las mesas: " + AccountText.Error(ex), ToastKind.Warning);
        }

        await ReloadParkedAsync();
    }

    private async Task ReloadParkedAsync()
    {
        try
        {
            _parked = await _parkedTickets.ListForTablesAsync();
        }
        catch (PosException ex)
        {
            _overlay.Toast("No se pudieron leer los tickets aparcados: " + ex.Message, ToastKind.Error);
        }

        Rebuild();
    }

    [RelayCommand]
    private void ShowPlan() => SetLayout(TablesLayout.Grid);

    [RelayCommand]
    private void ShowGrid() => SetLayout(TablesLayout.List);

    private void SetLayout(TablesLayout layout)
    {
        if (_preferences.TablesLayout == layout) return;
        _preferences.TablesLayout = layout;
        if (_preferences.Save() is { } error) _overlay.Toast("No se pudo guardar la preferencia: " + error, ToastKind.Warning);
        OnPropertyChanged(nameof(IsPlanLayout));
        OnPropertyChanged(nameof(IsGridLayout));
    }

    /// <summary>Rehace salas y mesas con la última copia de las cuentas y lo aparcado, conservando la sala y la mesa elegidas.</summary>
    private void Rebuild()
    {
        var snapshot = _tables.Current;
        _rooms = _floor.IsEmpty ? AccountsOnlyRooms(snapshot) : _floor.Rooms;
        Rooms.Clear();
        foreach (var r in _rooms) Rooms.Add(new TableRoomViewModel(r, SelectRoom));
        OnPropertyChanged(nameof(ShowRoomTabs));

        var all = _rooms.SelectMany(r => r.Tables).Select(NewTile).ToList();
        FreeLegend = "Libre · " + all.Count(t => t.IsFree);
        OccupiedLegend = "Ocupada · " + all.Count(t => t.IsOccupied);
        BillLegend = "Pide la cuenta · " + all.Count(t => t.IsBillRequested);
        PendingLegend = "Sin enviar · " + all.Count(t => t.IsPendingSend);
        PendingTables = _parked.Select(p => p.TableId).Distinct(StringComparer.Ordinal).Count();
        OnPropertyChanged(nameof(HasPendingTables));
        IsEmpty = all.Count == 0;

        var room = Rooms.FirstOrDefault(r => r.Room.Id == _roomId) ?? Rooms.FirstOrDefault();
        if (room is null)
        {
            FloorTables.Clear();
            TablePager.Show([], "room:");
            SelectedTable = null;
            return;
        }

        SelectRoom(room);
    }

    /// <summary>Sin plano en el panel, las mesas con cuenta abierta se muestran igualmente.</summary>
    private static IReadOnlyList<TableRoom> AccountsOnlyRooms(OpenAccountsSnapshot? snapshot)
    {
        var spots = (snapshot?.Orders ?? [])
            .Where(o => o.TableId is not null)
            .GroupBy(o => o.TableId!, StringComparer.Ordinal)
            .Select(g => new TableSpot(g.Key, g.First().TableName ?? "?", string.Empty, 0, 0, 80, 80, false))
            .ToList();
        return spots.Count == 0 ? [] : [new TableRoom(string.Empty, "Cuentas abiertas", 0, 0, spots)];
    }

    private TableTileViewModel NewTile(TableSpot spot) => new(
        spot,
        _tables.Current?.ForTable(spot.Id),
        _parked.FirstOrDefault(p => string.Equals(p.TableId, spot.Id, StringComparison.Ordinal)),
        _clock.GetUtcNow(),
        SelectTable);

    private void SelectRoom(TableRoomViewModel room)
    {
        foreach (var r in Rooms) r.IsSelected = ReferenceEquals(r, room);
        _roomId = room.Room.Id;

        var selectedId = SelectedTable?.Id;
        var tiles = room.Room.Tables.Select(NewTile).ToList();
        FloorTables.Clear();
        foreach (var tile in tiles) FloorTables.Add(tile);
        TablePager.Show(tiles, "room:" + room.Room.Id);

        HasFloorPlan = room.Room.Tables.Any(t => t.X > 0 || t.Y > 0);
        RoomWidth = room.Room.Width > 0 ? room.Room.Width : room.Room.Tables.Select(t => t.X + t.Width).DefaultIfEmpty(0).Max();
        RoomHeight = room.Room.Height > 0 ? room.Room.Height : room.Room.Tables.Select(t => t.Y + t.Height).DefaultIfEmpty(0).Max();

        var selected = tiles.FirstOrDefault(t => t.Id == selectedId);
        if (selected is not null) selected.IsSelected = true;
        SelectedTable = selected;
    }

    private void SelectTable(TableTileViewModel tile)
    {
        foreach (var t in FloorTables) t.IsSelected = ReferenceEquals(t, tile);
        SelectedTable = tile;
    }

    /// <summary>Lleva la mesa (con su cuenta, si la tiene) al ticket de la venta.</summary>
    [RelayCommand]
    private async Task OpenTableAsync()
    {
        if (SelectedTable is not { } table) return;
        if (await _sale.LoadTableAsync(table.Spot, table.Account))
        {
            _navigation.NavigateTo<SaleViewModel>();
        }
    }

    /// <summary>El cobro de la cuenta va por la venta: se abre la mesa en el ticket y se cobra desde allí.</summary>
    [RelayCommand]
    private async Task ChargeAsync()
    {
        if (SelectedTable is not { Account: not null } table) return;
        if (!await _sale.LoadTableAsync(table.Spot, table.Account)) return;
        _navigation.NavigateTo<SaleViewModel>();
        await _sale.ChargeCommand.ExecuteAsync(null);
    }

    [RelayCommand]
    private async Task FireAsync()
    {
        if (SelectedAccount is { } account && NextCourse is { } course)
        {
            await _sale.FireCourseAsync(account, course);
            Rebuild();
        }
    }

    [RelayCommand]
    private Task MoveTableAsync() => RunOnAccountAsync(_sale.MoveAccountAsync);

    [RelayCommand]
    private Task PrintBillAsync() => RunOnAccountAsync(_sale.PrintPreBillAsync);

    [RelayCommand]
    private Task GuestsAsync() => RunOnAccountAsync(_sale.EditGuestsAsync);

    [RelayCommand]
    private Task DiscountAsync() => RunOnAccountAsync(_sale.DiscountAccountAsync);

    [RelayCommand]
    private Task CancelAccountAsync() => RunOnAccountAsync(_sale.CancelAccountAsync);

    private async Task RunOnAccountAsync(Func<OpenOrder, Task> action)
    {
        if (SelectedAccount is not { } account) return;
        await action(account);
        Rebuild();
    }

    /// <summary>
    /// Manda a la cuenta de la mesa lo que se aparcó en ella sin conexión: cada ticket aparcado es
    /// una ronda (o abre la cuenta), con su id como clave de idempotencia. Si el servidor lo
    /// rechaza, el ticket vuelve a Aparcados.
    /// </summary>
    [RelayCommand]
    private async Task SendParkedAsync()
    {
        if (SelectedTable is not { } table || !CanSendParked) return;
        var user = _session.RequireUser().Id;
        IsSendingParked = true;
        try
        {
            foreach (var ticket in SelectedParked)
            {
                ParkedTicketPayload payload;
                List<AccountLineInput> lines;
                try
                {
                    payload = ParkedTickets.Deserialize(ticket.PayloadJson);
                    lines = [.. payload.Lines.Select(l => new AccountLineInput
                    {
                        ProductId = l.ProductId ?? throw new InvalidOperationException("Un artículo libre no puede ir a una cuenta de mesa."),
                        Quantity = l.Quantity,
                        Modifiers = [.. l.Modifiers.Select(m => new AccountLineModifierInput { ModifierId = m.ModifierId })],
                        Notes = l.Notes,
                        Course = l.Course,
                    })];
                }
                catch (Exception ex) when (ex is System.Text.Json.JsonException or InvalidOperationException)
                {
                    await _overlay.AlertAsync("No se ha enviado lo aparcado", ex.Message + " Recupéralo desde Aparcados en la venta.");
                    return;
                }

                await _parkedTickets.TakeAsync(ticket.ParkedId, user);
                try
                {
                    await _sale.SendLinesAsync(_tables.Current?.ForTable(table.Id), table.Id, payload.Guests, ticket.ParkedId, lines, sendToKitchen: true);
                }
                catch (PosApiException ex)
                {
                    await _parkedTickets.ReactivateAsync(ticket.ParkedId, ex.Message);
                    await _overlay.AlertAsync("No se ha enviado lo aparcado", AccountText.Error(ex) + " Sigue aparcado en la mesa.");
                    return;
                }
            }

            _overlay.Toast("Lo aparcado ya está en la cuenta de la " + table.Title.ToLowerInvariant(), ToastKind.Success);
        }
        finally
        {
            IsSendingParked = false;
            await ReloadParkedAsync();
        }
    }
}
