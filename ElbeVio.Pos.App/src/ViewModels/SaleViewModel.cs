/*
 * Backs the sale screen by holding the table, guest count and open account that the ticket belongs
 * to, alongside the unsent lines being added. The account's lines are wrapped as selectable line
 * view models and grouped into kitchen rounds, with the unsent lines last. When the live table
 * snapshot changes, the loaded account is replaced only if a tracked field differs. Changing the
 * account raises notifications for the dependent flags and for whether Charge can run.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ElbeVio.Pos.App.Navigation;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.App.Views;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Permissions;
using ElbeVio.Pos.Core.Sales;
using ElbeVio.Pos.Data.Sales;
using ElbeVio.Pos.Printing;
using ElbeVio.Pos.Sync;
using Microsoft.Extensions.Logging;

namespace ElbeVio.Pos.App.ViewModels;

public sealed partial class SaleViewModel : ViewModelBase, INavigationAware, ISectionPage
{
    private string? _roundRequestId;
    private string? _roundRequestKey;
    private CatalogImageCache? _images;
    private PosPreferences? _catalogPrefs;
    private readonly ICatalogService _catalogService;
    private readonly PosSession _session;
    private readonly IOverlayService _overlay;
    private readonly CheckoutService _checkout;
    private readonly TimeProvider _clock;
    private readonly ParkedTickets _parked;
    private readonly ISyncStatus _sync;
    private readonly ITableAccountsService _tables;
    private readonly INavigationService _navigation;
    private readonly PinLockout _lockout;
    private readonly CartBackupService _backup;
    private readonly ICustomerDirectory _customers;
    private readonly OrderActionsFlow _actions;
    private readonly ILogger<SaleViewModel> _log;
    private readonly InvoiceCustomerService _invoiceCustomers;
    private CatalogResponse? _catalog;
    private int? _discountPercent;
    private long _discountFixedCents;
    private string? _lastSaleId;
    private DateTimeOffset? _startedAt;
    private DisplaySettings? _display;
    private const double ProductSpacing = 12;
    private const double CategorySpacing = 14;
    public const int TopSellersMax = 24;
    public const int TopSellersDays = 30;
    private IStockService? _stock;
    private ISalesRanking? _ranking;
    /// <summary>
    /// Setting the table refreshes the button text, titles, kitchen hint and discount eligibility
    /// in one step.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasTable), nameof(TableButtonText), nameof(DestinationTitle), nameof(TicketSubtitle), nameof(CanApplyDiscount), nameof(KitchenHint))]
    public partial TableSpot? Table { get; private set; }

    public bool HasTable => Table is not null;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TicketSubtitle))]
    public partial int? Guests { get; private set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAccount), nameof(IsEmpty), nameof(TicketSubtitle), nameof(CanApplyDiscount), nameof(HasPendingCourses))]
    [NotifyCanExecuteChangedFor(nameof(ChargeCommand))]
    public partial OpenOrder? Account { get; private set; }

    public bool HasAccount => Account is not null;

    public bool HasPendingCourses => Account?.PendingCourses is { Count: > 0 };

    public string TableButtonText => Table is null ? "Mesa" : AccountText.TableTitle(Table.Name);

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AccountNotice))]
    public partial bool IsOnline { get; private set; } = true;

    /// <summary>
    /// Non-null only when an account is loaded and the terminal is offline. IsOnline starts true,
    /// so there is no notice until it is set otherwise.
    /// </summary>
    public string? AccountNotice => Account is not null && !IsOnline
        ? "Sin conexión: la cuenta es la última copia (solo lectura). Lo nuevo se aparcará en la mesa en este TPV."
        : null;

    /// <summary>
    /// Removing lines already sent to the kitchen is limited to the Manager role. With no
    /// current user, it is false.
    /// </summary>
    public bool CanRemoveSentLines => _session.CurrentUser?.Role is TpvRole.Manager;

    [ObservableProperty]
    public partial AccountLineViewModel? SelectedAccountLine { get; private set; }

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SendToKitchenCommand), nameof(ChargeCommand))]
    public partial bool IsSending { get; private set; }

    /// <summary>
    /// Each wrapper gets callbacks for selecting and removing the line. CanRemoveSentLines is
    /// passed as a lambda, so the role is checked when asked rather than fixed at build time. The
    /// selection is cleared because the old wrappers are discarded, and totals are then
    /// recalculated.
    /// </summary>
    private void RebuildAccountLines()
    {
        _accountLines = Account is null
            ? []
            : [.. Account.Lines.Select(l => new AccountLineViewModel(l, SelectAccountLine, RemoveAccountLineAsync, () => CanRemoveSentLines))];
        SelectedAccountLine = null;
        Recalculate();
    }

    /// <summary>
    /// Account lines are grouped by round number in ascending order, and each group is matched to
    /// its kitchen round record. A round with no record passes null. ToDictionary throws if two
    /// kitchen rounds share a number. For example, lines in rounds 2, 1 and 2 plus one unsent line
    /// give "Ronda 1", then "Ronda 2" with two lines, then the editable "Nuevo · sin enviar" group.
    /// </summary>
    private IReadOnlyList<TicketRoundViewModel> BuildRounds()
    {
        var rounds = new List<TicketRoundViewModel>();
        if (Account is not null)
        {
            var kitchenRounds = Account.Rounds.ToDictionary(r => r.Round);
            foreach (var group in _accountLines.GroupBy(l => l.Line.Round).OrderBy(g => g.Key))
            {
                var (kitchen, when) = AccountText.Round(kitchenRounds.GetValueOrDefault(group.Key), group.Select(l => l.Line), _clock);
                rounds.Add(new TicketRoundViewModel($"Ronda {group.Key}{when} · {AccountText.Kitchen(kitchen)}", false, [.. group]));
            }
        }
        if (Lines.Count > 0) rounds.Add(new("Nuevo · sin enviar", true, Lines));
        return rounds;
    }

    /// <summary>
    /// Selection is exclusive across both lists: only the exact instance passed in is marked, and
    /// any selected unsent line is cleared.
    /// </summary>
    private void SelectAccountLine(AccountLineViewModel line)
    {
        foreach (var candidate in _accountLines) candidate.IsSelected = ReferenceEquals(candidate, line);
        foreach (var candidate in Lines) candidate.IsSelected = false;
        SelectedLine = null;
        SelectedAccountLine = line;
    }

    /// <summary>
    /// Id of the account currently being moved. OnAccountsChanged ignores updates for it.
    /// </summary>
    private string? _movingAccountId;

    private void OnAccountsChanged()
    {
        // Auto-refresh while waiting (sale.md §"Actualización de la cuenta").
        // The account being moved is skipped: the floor its own move publishes lacks it after a merge.
        if (Account is not { } loaded || loaded.Id == _movingAccountId || _tables.Current is not { IsLive: true } snapshot) return;
        // The loaded account is looked up by id in the live snapshot.
        var current = snapshot.Orders.FirstOrDefault(o => o.Id == loaded.Id);
        if (current is null)
        {
            // When the account has vanished but the table holds another order, that order is
            // adopted. Otherwise the account is dropped, and the table context is kept if unsent
            // lines still need it.
            if (Table is { } table && snapshot.ForTable(table.Id) is { } other) Account = other;  // resumed from another terminal
            else
            {
                Account = null;
                if (Lines.Count == 0) ClearTableContext();  // directly to the table map (sale.md §"Cambio de mesa")
                _overlay.Toast("La cuenta de la mesa se ha cerrado en otro puesto.", ToastKind.Warning);
            }
            return;
        }
        // PendingCourses counts as equal when both are null or both hold the same items in order.
        // Returning here avoids reassigning Account and raising notifications when nothing tracked
        // has changed.
        if (current.Version == loaded.Version && current.Status == loaded.Status
            && current.BoardStage == loaded.BoardStage
            && current.RequestedBillAt == loaded.RequestedBillAt
            && current.Guests == loaded.Guests
            && current.KitchenAt == loaded.KitchenAt
            && (current.PendingCourses is null || loaded.PendingCourses is null
                ? current.PendingCourses == loaded.PendingCourses
                : current.PendingCourses.SequenceEqual(loaded.PendingCourses))
            && current.TableId == loaded.TableId)
            return;
        // Any difference, including a version bump alone, replaces the account with the snapshot's
        // copy.
        Account = current;
    }
}
