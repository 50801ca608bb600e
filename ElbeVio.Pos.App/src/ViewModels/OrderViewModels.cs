/*
 * Turns server open orders into view models for a POS orders screen and a kitchen board. Each row
 * derives its title, channel, board stage, payment state and available actions from one OpenOrder
 * and a clock value captured when the row is built. Rows do not act on their own: selection and
 * every action go back to the owner through the injected callbacks. Filter chips use the same
 * callback pattern. Each column holds one stage's cards, their count and a pager, all refilled
 * together by Set.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.App.Controls;
using ElbeVio.Pos.App.Services;

namespace ElbeVio.Pos.App.ViewModels;

public sealed partial class ServerOrderRowViewModel(OpenOrder order,
    DateTimeOffset now,
    Action<ServerOrderRowViewModel> select,
    Func<ServerOrderRowViewModel, string, Task>? act = null) : ObservableObject
{
    /// <summary>
    /// Age, AgeText and IsLate are measured against this captured time, so they stay fixed until a
    /// new row is built; nothing in this class reassigns it.
    /// </summary>
    private DateTimeOffset _now = now;
    private readonly Action<ServerOrderRowViewModel> _select = select;
    private readonly Func<ServerOrderRowViewModel, string, Task>? _act = act;

    public OpenOrder Order { get; } = order;

    /// <summary>
    /// Falls back from table, to customer name, to the channel label, so a takeaway with no name
    /// shows "Para llevar".
    /// </summary>
    public string Title =>
        !string.IsNullOrEmpty(Order.TableName) ? $"Mesa {Order.TableName}" :
        !string.IsNullOrEmpty(Order.CustomerName) ? Order.CustomerName :
        SourceText;

    /// <summary>
    /// The unit count sums line quantities, so two lines of 2 and 3 show "5 uds."
    /// </summary>
    public string Subtitle => $"#{Order.OrderNumber} · {SourceText} · {Order.CreatedAt.ToLocalTime().ToString("HH:mm", Spanish)} · {Order.Lines.Sum(l => l.Quantity)} uds.";

    /// <summary>
    /// Source wins over Type and both are upper-cased, so Source null with Type "delivery" gives "A
    /// domicilio"; unmatched values show "Cuenta".
    /// </summary>
    public string SourceText => (Order.Source ?? Order.Type).ToUpperInvariant() switch
    {
        "QR" => "Pedido QR",
        "WHATSAPP" => "WhatsApp",
        // A cart placed through a table's QR code is a QR order (it carries the
        // table). Without a table it is just a web order.
        "WEB" or "ONLINE" or "MOBILE" => Order.TableId != null ? "Pedido QR" : "Pedido web",
        "HANDHELD" or "WAITER" or "COMANDERO" => "Comandero",
        "TPV" or "POS" or "POS_NATIVE" => "TPV",
        "TPV_WEB" => "TPV web",
        "DINE_IN" or "TABLE" => "Mesa",
        "TAKEAWAY" or "PICKUP" => "Para llevar",
        "DELIVERY" => "A domicilio",
        _ => "Cuenta",
    };

    /// <summary>
    /// &amp;&amp; binds tighter than ||. A known customer source always counts, and with no Source
    /// any Type other than TPV (in any case) counts too.
    /// </summary>
    public bool IsCustomerOrder => Order.Source?.ToUpperInvariant() is "WEB" or "ONLINE" or "MOBILE" or "QR" or "WHATSAPP"
        || Order.Source is null && !string.Equals(Order.Type, "TPV", StringComparison.OrdinalIgnoreCase);

    // Where an order came from, as one short key for the orders screen.
    public string ChannelKey
    {
        get
        {
            // A null Source becomes empty so the switch falls through to the Type rules; Type
            // itself must be non-null here.
            var source = (Order.Source ?? string.Empty).ToUpperInvariant();
            var type = Order.Type.ToUpperInvariant();
            var web = source is "WEB" or "ONLINE" or "MOBILE";
            // Type is checked before the web flag, so Source "WEB" with Type "DELIVERY" and no
            // table gives "delivery", while with a table it gives "qr". Source "POS_NATIVE" with a
            // table gives "table", because the table check comes before the tpv checks.
            return source switch
            {
                "QR" => "qr",
                "WHATSAPP" => "whatsapp",
                _ when web && Order.TableId is not null => "qr",
                _ => type switch
                {
                    "DELIVERY" => "delivery",
                    "TAKEAWAY" or "PICKUP" => "pickup",
                    _ when web => "web",
                    _ when Order.TableId is not null => "table",
                    _ when source is "POS_NATIVE" or "TPV_WEB" or "COMANDERO" => "tpv",
                    _ when type == "TPV" => "tpv",
                    _ => "web",
                },
            };
        }
    }

    /// <summary>
    /// The table and tpv keys are refined through SourceText. Source "COMANDERO" with a table gives
    /// key "table", which shows "Comandero".
    /// </summary>
    public string ChannelText => ChannelKey switch
    {
        "qr" => Order.TableName is { Length: > 0 } table ? $"QR · Mesa {table}" : "QR",
        "whatsapp" => string.Equals(Order.Type, "DELIVERY", StringComparison.OrdinalIgnoreCase)
            ? "WhatsApp · Delivery" : "WhatsApp · Recogida",
        "delivery" => "Delivery",
        "pickup" => "Recogida",
        "table" => SourceText == "Comandero" ? "Comandero" : "Mesa",
        "tpv" => SourceText is "Comandero" or "TPV web" ? SourceText : "Barra · TPV",
        _ => "Web",
    };

    public string NumberText => $"#{Order.OrderNumber}";

    // The kitchen board stage (NEW / ACCOUNT / PREPARING / READY / OUT_FOR_DELIVERY / CLOSED).
    public OrderStage Stage => Order.BoardStage switch
    {
        "NEW" or "ACCOUNT" => OrderStage.New,
        "PREPARING" => OrderStage.Preparing,
        "READY" or "OUT_FOR_DELIVERY" => OrderStage.Ready,
        "CLOSED" => OrderStage.Closed,
        // Fallback to the raw status if BoardStage is somehow missing.
        _ => Order.Status.ToUpperInvariant() switch
        {
            "IN_KITCHEN" or "PREPARING" or "ACCEPTED" or "CONFIRMED" => OrderStage.Preparing,
            "SERVED" or "READY" or "DELIVERING" or "OUT_FOR_DELIVERY" => OrderStage.Ready,
            "CANCELLED" or "DELIVERED" or "REFUNDED" => OrderStage.Closed,
            _ => OrderStage.New,
        },
    };

    public bool IsNewStage => Stage == OrderStage.New;
    public bool IsPreparingStage => Stage == OrderStage.Preparing;
    public bool IsReadyStage => Stage == OrderStage.Ready;
    /// <summary>
    /// Compares the raw stage exactly, which separates out-for-delivery cards from plain READY ones
    /// inside the Ready column.
    /// </summary>
    public bool IsOutForDelivery => Order.BoardStage == "OUT_FOR_DELIVERY";

    /// <summary>
    /// Goes negative if the order's CreatedAt is later than the captured time.
    /// </summary>
    public TimeSpan Age => _now - Order.CreatedAt;
    public string AgeText => DisplayText.Elapsed(Age, Stage == OrderStage.New);
    /// <summary>
    /// A New order is late after 8 minutes and any other stage after 15. A 9-minute order is late
    /// while New but not while Preparing.
    /// </summary>
    public bool IsLate => Stage == OrderStage.New ? Age > TimeSpan.FromMinutes(8) : Age > TimeSpan.FromMinutes(15);
    public string ItemsText => string.Join(" · ", Order.Lines.Select(l => $"{l.Quantity} × {l.Name}"));
    /// <summary>
    /// Over-payment is clamped, so total 1000 with 1200 paid gives 0 due, not -200.
    /// </summary>
    public long DueCents => Math.Max(0, Order.TotalCents - Order.PaidCents);
    public string DueText => Money.FromCents(DueCents).ToDisplayString();
    public string TotalText => Money.FromCents(Order.TotalCents).ToDisplayString();
    public bool HasPartialPayment => Order.PaidCents > 0;
    /// <summary>
    /// Settled orders show "pagado online" or "pagado", partial ones show the paid amount, and
    /// unpaid ones show "sin pagar".
    /// </summary>
    public string PaidText => Order.PaidCents > 0
        ? DueCents == 0 ? (IsCustomerOrder ? "pagado online" : "pagado") : "pagado " + Money.FromCents(Order.PaidCents).ToDisplayString()
        : "sin pagar";
    /// <summary>
    /// True for a zero-total order even when the server flag is false.
    /// </summary>
    public bool IsPaid => Order.IsPaid || DueCents == 0;
    public bool CanCharge => Order.IsOpen;
    public string CardAmountText => IsPaid ? TotalText : DueText;
    public string ChargeButtonText => IsPaid ? "Emitir ticket" : "Cobrar " + DueText;

    /// <summary>
    /// Any action not listed, CHARGE included, falls to "Ticket" or "Cobrar" depending on paid.
    /// </summary>
    public static string? ActionLabel(string action, bool paid) => action switch
    {
        "ACCEPT" => "Aceptar",
        "READY" => "Listo",
        "OUT_FOR_DELIVERY" => "En reparto",
        "DELIVERED" => "Entregado",
        "REJECT" => "Rechazar",
        _ => paid ? "Ticket" : "Cobrar",
    };

    [ObservableProperty]
    private bool isSelected;

    /// <summary>
    /// The row does not set IsSelected itself; the owner's callback receives the row.
    /// </summary>
    [RelayCommand]
    private void Select() => _select(this);

    public string? PrimaryAction
    {
        get
        {
            // AdvanceOrder's sequence sets priority, and matching is case-sensitive. DELIVERED is
            // held back while unpaid, so with StatusActions ["DELIVERED"] on an unpaid open order
            // the result is CHARGE. A closed order then gets null.
            var advance = AdvanceOrder.FirstOrDefault(a => Order.StatusActions.Contains(a, StringComparer.Ordinal));
            if (advance != null && (advance != "DELIVERED" || IsPaid)) return advance;
            return CanCharge ? ChargeAction : null;
        }
    }

    public bool HasPrimaryAction => PrimaryAction is not null;
    public string ActionText => PrimaryAction is { } action ? ActionLabel(action, IsPaid) ?? string.Empty : string.Empty;

    /// <summary>
    /// Highlighted for an unpaid charge or for ACCEPT; a ticket or READY is not.
    /// </summary>
    public bool ActionIsPrimary => PrimaryAction == ChargeAction && !IsPaid || PrimaryAction == "ACCEPT";

    public IReadOnlyList<OrderActionViewModel> DetailActions
    {
        get
        {
            // Rebuilt on every read, including each HasDetailActions check. Unlike PrimaryAction,
            // this list keeps DELIVERED even when unpaid and never includes CHARGE.
            var actions = new List<OrderActionViewModel>();
            foreach (var action in AdvanceOrder.Where(a => Order.StatusActions.Contains(a, StringComparer.Ordinal)))
            {
                // The first flag is set only for ACCEPT here.
                actions.Add(new OrderActionViewModel(action, ActionLabel(action, IsPaid) ?? action,
                    action is "ACCEPT", false, Run));
            }
            // REJECT always goes last and is the only entry with the second flag set.
            if (Order.StatusActions.Contains("REJECT", StringComparer.Ordinal))
                actions.Add(new OrderActionViewModel("REJECT", ActionLabel("REJECT", false) ?? "Rechazar", false, true, Run));
            return actions;
        }
    }

    public bool HasDetailActions => DetailActions.Count > 0;

    /// <summary>
    /// Does nothing when there is no primary action.
    /// </summary>
    [RelayCommand]
    private Task PrimaryAsync() => PrimaryAction is { } action ? Run(action) : Task.CompletedTask;

    [RelayCommand]
    private Task ChargeAsync() => Run(ChargeAction);

    /// <summary>
    /// Without an action callback every button completes immediately with no effect.
    /// </summary>
    private Task Run(string action) => _act?.Invoke(this, action) ?? Task.CompletedTask;

    public const string ChargeAction = "CHARGE";
    /// <summary>
    /// The position of each entry here is its priority for PrimaryAction and its display order in
    /// DetailActions.
    /// </summary>
    private static readonly string[] AdvanceOrder = ["ACCEPT", "READY", "OUT_FOR_DELIVERY", "DELIVERED"];
    private static readonly CultureInfo Spanish = CultureInfo.GetCultureInfo("es-ES");
}

public sealed partial class OrderFilterViewModel : ObservableObject
{
    [ObservableProperty] private bool isSelected;
    private readonly Action<OrderFilterViewModel> _select;

    public OrderFilterViewModel(string key, string label, int count, Action<OrderFilterViewModel> select)
    {
        _select = select;
        Key = key;
        // The label and count are fixed at construction, so a changed count needs a new chip.
        Text = $"{label} · {count}";
        Count = count;
    }

    public string Key { get; }
    public string Text { get; }
    public int Count { get; }

    [RelayCommand]
    private void Select() => _select(this);
}

public sealed partial class OrderColumnViewModel : ObservableObject
{
    /// <summary>
    /// The pager's spec reuses this height so cards and paging stay in step.
    /// </summary>
    public const double CardHeight = 160;

    public OrderColumnViewModel(OrderStage stage, string title)
    {
        Stage = stage;
        Title = title;
        Cards = [];
        Pager = new FitPager<ServerOrderRowViewModel>(new GridFitSpec(220, 120, CardHeight, 0, CardHeight, 1, 12, 1, 0, 1, 1));
    }

    public OrderStage Stage { get; }
    public string Title { get; }
    public bool IsNew => Stage == OrderStage.New;
    public bool IsPreparing => Stage == OrderStage.Preparing;
    public bool IsReady => Stage == OrderStage.Ready;

    public ObservableCollection<ServerOrderRowViewModel> Cards { get; }
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsEmpty))]
    public partial int Count { get; private set; }
    public bool IsEmpty => Count == 0;
    public FitPager<ServerOrderRowViewModel> Pager { get; }

    /// <summary>
    /// Replaces the whole column. Count is set after the cards are added so IsEmpty is re-raised
    /// with it, and the pager gets its own copy of the list.
    /// </summary>
    public void Set(IEnumerable<ServerOrderRowViewModel> cards, string key = "all")
    {
        Cards.Clear();
        foreach (var card in cards) Cards.Add(card);
        Count = Cards.Count;
        Pager.Show(Cards.ToList(), key, true);
    }
}

/// <summary>Columna del tablero de pedidos, en el orden en que se muestran.</summary>
public enum OrderStage
{
    /// <summary>
    /// The declaration order is the board's column order.
    /// </summary>
    New,
    Preparing,
    Ready,
    Closed,
}
