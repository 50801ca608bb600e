/*
 * View models for a restaurant floor plan. Each table tile combines a table spot with its open
 * order and parked ticket, if either exists. From these it works out a fixed state, the time since
 * the order was created, the amount to show, and layout values. Room tiles label a room with its
 * table count. Both tile types report clicks through a callback passed to their constructor.
 */
using Avalonia;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ElbeVio.Pos.App.Controls;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Data.Storage;
using ElbeVio.Pos.Sync;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>The state of a table on the floor.</summary>
public enum TableState
{
    Free,
    Occupied,
    BillRequested,
    PendingSend,
}

/// <summary>A tile placed on the floor plan by its position and size in the room.</summary>
public interface IFloorItem
{
    double X { get; }
    double Y { get; }
    double Width { get; }
    double Height { get; }
    bool IsRound { get; }
}

public sealed partial class TableTileViewModel : ObservableObject, IFloorItem
{
    readonly Action<TableTileViewModel> _select;

    public TableTileViewModel(TableSpot spot, OpenOrder? account, ParkedTicket? parked,
        DateTimeOffset now, Action<TableTileViewModel> select)
    {
        Spot = spot;
        Account = account;
        Parked = parked;
        _select = select;
        // An open account takes precedence over a parked ticket. A tile counts as PendingSend only
        // when it has a parked ticket and no account. An account moves to BillRequested once
        // RequestedBillAt is set.
        State = account is null ? parked is null ? TableState.Free : TableState.PendingSend :
            account.RequestedBillAt is null ? TableState.Occupied : TableState.BillRequested;
        // The age is computed once, from the supplied time, so the elapsed text stays the same
        // until the tile is rebuilt.
        Age = account is null ? TimeSpan.Zero : now - account.CreatedAt;
    }

    public TableSpot Spot { get; }
    public string Id => Spot.Id;
    public string Name => Spot.Name;
    public string Title => AccountText.TableTitle(Spot.Name);
    public double X => Spot.X;
    public double Y => Spot.Y;
    public double Width => Spot.Width;
    public double Height => Spot.Height;
    public bool IsRound => Spot.IsRound;
    /// <summary>
    /// A radius of 999 is far larger than any tile side, so round tiles get fully curved edges.
    /// </summary>
    public CornerRadius Corner => IsRound ? new CornerRadius(999) : new CornerRadius(18);
    public OpenOrder? Account { get; }
    public ParkedTicket? Parked { get; }
    public TableState State { get; }
    public TimeSpan Age { get; }
    public bool IsFree => State == TableState.Free;
    public bool IsOccupied => State == TableState.Occupied;
    public bool IsBillRequested => State == TableState.BillRequested;
    public bool IsPendingSend => State == TableState.PendingSend;
    public bool HasAccount => Account is not null;
    /// <summary>
    /// The amount due never goes below zero. For example, a total of 2500 with 3000 paid gives 0,
    /// not -500.
    /// </summary>
    public long DueCents => Account is null ? 0 : Math.Max(0, Account.TotalCents - Account.PaidCents);

    /// <summary>
    /// An account shows what is still due, while a parked ticket shows its full total. A free table
    /// shows an empty string, which HasAmount tests.
    /// </summary>
    public string AmountText => Account is not null ? Money.FromCents(DueCents).ToDisplayString() :
        Parked is not null ? Money.FromCents(Parked.TotalCents).ToDisplayString() : string.Empty;

    public bool HasAmount => AmountText.Length > 0;

    public string MetaText => State switch
    {
        TableState.BillRequested => "Pide cuenta",
        TableState.Occupied => DisplayText.Elapsed(Age),
        TableState.PendingSend => "Sin enviar",
        _ => "Libre"
    };

    public string StateText => State switch
    {
        TableState.BillRequested => "Pide la cuenta · " + DisplayText.Elapsed(Age),
        TableState.Occupied => "Ocupada · " + DisplayText.Elapsed(Age),
        TableState.PendingSend => "Aparcada sin enviar",
        _ => "Libre"
    };

    [ObservableProperty] bool isSelected;

    /// <summary>
    /// Select only calls the owner's callback and does not set IsSelected on its own.
    /// </summary>
    [RelayCommand]
    void Select() => _select(this);
}

public sealed partial class TableRoomViewModel : ObservableObject
{
    Action<TableRoomViewModel>? _select;
    public TableRoomViewModel(TableRoom room, Action<TableRoomViewModel> select) { _select = select; Room = room; }
    public TableRoom Room { get; }
    /// <summary>
    /// A room named Terraza with 6 tables shows as "Terraza · 6".
    /// </summary>
    public string Text => $"{Room.Name} · {Room.Tables.Count}";
    [ObservableProperty] bool isSelected;
    [RelayCommand]
    void Select() => _select!(this);
}

public sealed record TableRoundRow(string Label, string Status, bool IsHighlighted);
