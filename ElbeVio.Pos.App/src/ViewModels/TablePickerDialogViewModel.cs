/*
 * Lets the user pick a table from a floor plan split into rooms. The constructor builds one room
 * view model per room and opens the room holding the current table. Selecting a room rebuilds the
 * table tiles, each with its open account and a parked ticket, and hands them to the pager.
 * Picking a tile marks it and may adopt the account's guest count, and confirming closes the
 * dialog with the table and, only when guests are asked, the count.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using ElbeVio.Pos.App.Controls;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Data.Storage;
using ElbeVio.Pos.Sync;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>La mesa elegida y el comensalaje con que se quiere abrir o poner.</summary>
public sealed record TablePick(TableSpot Table, int? Guests);

/// <summary>
/// Elegir mesa del plano: se muestran las mesas de cada sala con su cuenta abierta y lo
/// que está aparcado para cada mesa, y se sugiere el comensalaje de la mesa elegida.
/// </summary>
public sealed partial class TablePickerDialogViewModel : DialogViewModel<TablePick>
{
    private readonly TableFloor _floor;
    private readonly OpenAccountsSnapshot _accounts;
    private readonly IReadOnlyList<ParkedTicket> _parked;
    private readonly DateTimeOffset _now;
    private readonly string? _excludeTableId;

    public TablePickerDialogViewModel(
        string title,
        string? subtitle,
        TableFloor floor,
        OpenAccountsSnapshot? accounts,
        IReadOnlyList<ParkedTicket> parked,
        DateTimeOffset now,
        string? currentTableId,
        int? guests,
        bool askGuests,
        string? excludeTableId = null)
    {
        Title = title;
        Subtitle = subtitle;
        _floor = floor;
        _accounts = accounts;
        _parked = parked;
        _now = now;
        _excludeTableId = excludeTableId;
        AskGuests = askGuests;
        // Defaults to 2 guests; it is set before the initial pick so that an open account's guest
        // count can still override it.
        Guests = guests ?? 2;

        foreach (var room in floor.Rooms)
        {
            Rooms.Add(new TableRoomViewModel(room, SelectRoom));
        }

        // Falls back to the first room when the current table is in no room; with no rooms nothing
        // is selected and Tables stays empty.
        var start = floor.Rooms.FirstOrDefault(r => r.Tables.Any(t => t.Id == currentTableId))
                    ?? floor.Rooms.FirstOrDefault();
        if (start is not null)
        {
            SelectRoom(Rooms.First(r => r.Room.Id == start.Id));
        }

        if (currentTableId is not null)
        {
            // An excluded current table has no tile, so it is left unpicked.
            var table = Tables.FirstOrDefault(t => t.Id == currentTableId);
            if (table is not null)
            {
                Pick(table);
            }
        }
    }

    public override string Title { get; }

    public override double PanelWidth => 860;

    public string? Subtitle { get; }
    public bool HasSubtitle => !string.IsNullOrWhiteSpace(Subtitle);

    /// <summary>Hay más de una sala.</summary>
    public bool HasRooms => Rooms.Count > 1;

    /// <summary>El plano no trae ninguna mesa.</summary>
    public bool IsEmpty => _floor.IsEmpty;

    public bool AskGuests { get; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(GuestsText), nameof(ConfirmText))]
    [NotifyCanExecuteChangedFor(nameof(LessGuestsCommand))]
    public partial int Guests { get; set; }

    public string GuestsText => AccountText.Guests(Guests);

    /// <summary>La mesa en la que se confirmará; solo una se marca a la vez.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ConfirmText))]
    [NotifyPropertyChangedFor(nameof(PickedNotice))]
    [NotifyCanExecuteChangedFor(nameof(ConfirmCommand))]
    public partial TableTileViewModel? Picked { get; private set; }

    /// <summary>
    /// With guests asked, the text pairs the table with the guest count; otherwise the title is
    /// lowercased with Spanish rules, so Terraza 3 gives A la terraza 3.
    /// </summary>
    public string ConfirmText => Picked is null ? "Elige una mesa" : AskGuests ? $"{Picked.Title} · {GuestsText}" : $"A la {Picked.Title.ToLower(CultureInfo.GetCultureInfo("es-ES"))}";

    public string? PickedNotice
    {
        get
        {
            var account = Picked?.Account;
            if (account is null)
            {
                return null;
            }

            return AskGuests
                ? $"{Picked!.Title} tiene una cuenta abierta ({Money(account)}): se carga en el ticket y lo nuevo irá como ronda."
                : $"{Picked!.Title} tiene una cuenta abierta ({Money(account)}): las dos cuentas se juntarán.";
        }
    }

    public ObservableCollection<TableRoomViewModel> Rooms { get; } = [];

    public ObservableCollection<TableTileViewModel> Tables { get; } = [];

    public FitPager<TableTileViewModel> TablePager { get; } =
        new(GridFit.ForTiles(preferredWidth: 118, baseHeight: 92, aspect: 0, maxColumns: 12, spacing: 12, minWidthFloor: 0, minHeightFloor: 0, minColumns: 6));

    /// <summary>
    /// Shows what is still owed, never below zero: 4250 total and 1000 paid cents give 3250 cents,
    /// while overpayment gives 0.
    /// </summary>
    private static string Money(OpenOrder account) => ElbeVio.Pos.Core.Money.FromCents(Math.Max(0, account.TotalCents - account.PaidCents)).ToDisplayString();

    private void SelectRoom(TableRoomViewModel room)
    {
        foreach (var r in Rooms)
        {
            r.IsSelected = r == room;
        }

        // Picked is kept across room switches. Tiles are rebuilt as new objects, so only a tile in
        // the new room with the same id is marked again.
        var picked = Picked?.Id;
        // Tickets without a table are skipped; when several are parked on one table, only the
        // first in list order reaches its tile.
        var parkedByTable = _parked
            .Where(p => p.TableId is not null)
            .GroupBy(p => p.TableId!, StringComparer.Ordinal)
            .ToDictionary(g => g.Key, g => g.First(), StringComparer.Ordinal);

        Tables.Clear();
        foreach (var table in room.Room.Tables.Where(t => t.Id != _excludeTableId))
        {
            var tile = new TableTileViewModel(
                table,
                _accounts?.ForTable(table.Id),
                parkedByTable.GetValueOrDefault(table.Id),
                _now,
                Pick);
            tile.IsSelected = tile.Id == picked;
            Tables.Add(tile);
        }

        // remember: false sends each room back to its first page; Reveal then moves to the page of
        // the picked tile.
        TablePager.Show(Tables.ToList(), key: "room:" + room.Room.Id, remember: false);
        var selected = Tables.FirstOrDefault(t => t.IsSelected);
        if (selected is not null)
        {
            TablePager.Reveal(selected);
        }
    }

    /// <summary>Marca la mesa; mesa con cuenta abierta → sugiere su comensalaje.</summary>
    public void Pick(TableTileViewModel table)
    {
        ArgumentNullException.ThrowIfNull(table);
        foreach (var t in Tables)
        {
            t.IsSelected = t == table;
        }

        Picked = table;
        // Only an open account that carries a guest count replaces the current value, and only
        // while guests are asked.
        if (AskGuests && table.Account?.Guests is { } guests)
        {
            Guests = guests;
        }
    }

    /// <summary>Marca la mesa por id; cambia de sala si hace falta.</summary>
    public void Pick(string tableId)
    {
        // If no room holds the id, the shown room stays. Single then throws unless exactly one
        // shown tile has that id, which includes the case where the id is the excluded table.
        var room = Rooms.FirstOrDefault(r => r.Room.Tables.Any(t => t.Id == tableId));
        if (room is not null)
        {
            SelectRoom(room);
        }

        Pick(Tables.Single(t => t.Id == tableId));
    }

    [RelayCommand]
    private void MoreGuests() => Guests = Math.Min(99, Guests + 1);

    /// <summary>
    /// Disables the minus button at one guest; Guests change notifications re-query it.
    /// </summary>
    private bool CanLessGuests() => Guests > 1;

    [RelayCommand(CanExecute = nameof(CanLessGuests))]
    private void LessGuests() => Guests = Math.Max(1, Guests - 1);

    private bool CanConfirm() => Picked is not null;

    [RelayCommand(CanExecute = nameof(CanConfirm))]
    private void Confirm() => Close(new TablePick(Picked!.Spot, AskGuests ? Guests : null));
}
