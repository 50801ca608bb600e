using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Sales;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>One selectable refund payment method.</summary>
public sealed partial class RefundMethodViewModel : ObservableObject
{
    private readonly Action<RefundMethodViewModel> _select;

    public RefundMethodViewModel(PaymentMethod method, string label, Action<RefundMethodViewModel> select)
    {
        _select = select;
        Method = method;
        Label = label;
    }

    public PaymentMethod Method { get; }

    public string Label { get; }

    [ObservableProperty]
    public partial bool IsSelected { get; set; }

    [RelayCommand]
    private void Select() => _select(this);
}

/// <summary>
/// The "which dishes go back?" dialog. It lists the original ticket's lines, each with a
/// quantity from 0 up to what remains after earlier abonos; the total refunded is computed
/// live from the core calculator, including the lines' share of the ticket's discount and
/// tip. The method to give the money back is selected here too; confirming closes the
/// dialog with the selection.
/// </summary>
public sealed partial class RefundDialogViewModel : DialogViewModel<RefundSelection>
{
    private readonly Sale _original;
    private readonly RefundLedger _ledger;
    private readonly string _tpvUserId;
    /// <summary>
    /// Stays false until construction finishes, so the quantity callbacks fired while Lines,
    /// Methods and the selection are still being built cannot recalculate against half-set state.
    /// </summary>
    private bool _ready;

    public RefundDialogViewModel(Sale original, RefundLedger ledger, string tpvUserId)
    {
        ArgumentNullException.ThrowIfNull(original);
        ArgumentNullException.ThrowIfNull(ledger);
        _original = original;
        _ledger = ledger;
        _tpvUserId = tpvUserId;
        Title = "Abonar " + original.Invoice.Number;
        // Each line is capped at what the ledger says remains after earlier abonos, so a unit
        // already refunded can never be chosen again.
        Lines = original.Lines
            .Select(l => new RefundLineViewModel(l, ledger.RemainingQuantity(l.LineId), Recalculate))
            .ToList();

        // Efectivo / tarjeta, plus «otro» only when the ticket was paid with it.
        var available = new List<PaymentMethod> { PaymentMethod.Cash, PaymentMethod.Card };
        if (original.Payments.Any(p => p.Method == PaymentMethod.Other))
        {
            available.Add(PaymentMethod.Other);
        }

        // Cash and card are always offered; other joins only when some payment on the original
        // ticket used it.
        Methods = available.Select(m => new RefundMethodViewModel(m, SplitPartViewModel.MethodLabel(m), SelectMethod)).ToList();
        // Pre-select the original ticket's paying method.
        var main = RefundDrafts.MainMethod(original);
        // Falls back to the first method, cash, when the original's main method is not among those
        // offered, so a method is always selected.
        SelectMethod(Methods.FirstOrDefault(m => m.Method == main) ?? Methods[0]);

        AlreadyRefundedText = ledger.HasRefunds
            ? "Ya abonado: " + Money.FromCents(ledger.RefundedTotalCents).ToDisplayString()
              + " en " + ledger.Refunds.Count + " abono" + (ledger.Refunds.Count == 1 ? string.Empty : "s") + "."
            : null;

        // Flipped only after every member is set, then one explicit recalculation fills the totals
        // for the initial quantities.
        _ready = true;
        Recalculate();
    }

    public override string Title { get; }

    public override double PanelWidth => 780;

    public IReadOnlyList<RefundLineViewModel> Lines { get; }

    public IReadOnlyList<RefundMethodViewModel> Methods { get; }

    /// <summary>The method that will give the money back.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsCash))]
    public partial RefundMethodViewModel? SelectedMethod { get; private set; }

    /// <summary>Whether the chosen method is cash.</summary>
    public bool IsCash => SelectedMethod?.Method == PaymentMethod.Cash;

    /// <summary>"Ya abonado: …" — the already-refunded history, or null.</summary>
    public string? AlreadyRefundedText { get; }

    public bool HasAlreadyRefunded => AlreadyRefundedText != null;

    /// <summary>The total being refunded, in cents (always positive).</summary>
    [ObservableProperty]
    public partial long TotalCents { get; private set; }

    [ObservableProperty]
    public partial string TotalText { get; private set; } = string.Empty;

    [ObservableProperty]
    public partial string ConfirmText { get; private set; } = "Abonar";

    [ObservableProperty]
    public partial string? DetailText { get; private set; }

    [ObservableProperty]
    public partial string? TipHint { get; private set; }

    /// <summary>Whether every remaining unit of every line is in this abono.</summary>
    [ObservableProperty]
    public partial bool IsComplete { get; private set; }

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ConfirmCommand))]
    public partial bool HasSelection { get; private set; }

    /// <summary>The abono's line requests — every line with a non-zero quantity.</summary>
    public IReadOnlyList<RefundLineRequest> Requests =>
        Lines.Where(l => l.Quantity > 0).Select(l => new RefundLineRequest(l.Line.LineId, l.Quantity)).ToList();

    /// <summary>Builds the selected abono's draft, stamped with the chosen method and an optional reason.</summary>
    public SaleDraft BuildDraft(string? reason = null) => RefundDrafts.PartialRefundOf(
        _original,
        Requests,
        _tpvUserId,
        new PartialRefundOptions { PreviousRefunds = _ledger.Refunds, Method = SelectedMethod?.Method, Reason = reason });

    [RelayCommand]
    private void SelectAll()
    {
        foreach (var line in Lines)
        {
            line.Quantity = line.Remaining;
        }
    }

    [RelayCommand]
    private void SelectNone()
    {
        foreach (var line in Lines)
        {
            line.Quantity = 0;
        }
    }

    /// <summary>
    /// Keeps exactly one method flagged: every candidate is cleared except the one passed, compared
    /// by reference.
    /// </summary>
    private void SelectMethod(RefundMethodViewModel method)
    {
        foreach (var candidate in Methods)
        {
            candidate.IsSelected = ReferenceEquals(candidate, method);
        }

        SelectedMethod = method;
    }

    private void Recalculate()
    {
        if (!_ready)
        {
            return;
        }

        var requests = Requests;
        HasSelection = requests.Count > 0;
        // True only when each line's quantity equals its remaining units, so a ticket whose lines
        // are all fully refunded already counts as complete.
        IsComplete = Lines.All(l => l.Quantity == l.Remaining);

        // The tip is only refundable on a complete abono — say so while a partial
        // selection would leave part of the tip behind.
        var tipLeft = Math.Abs(_original.TipCents) - _ledger.RefundedTipCents;
        TipHint = tipLeft > 0 && !IsComplete
            ? "La propina (" + Money.FromCents(tipLeft).ToDisplayString() + ") solo se devuelve si se abona todo lo que queda."
            : null;

        // With nothing selected the calculator is skipped and everything resets to a zero total.
        if (!HasSelection)
        {
            TotalCents = 0;
            TotalText = Money.FromCents(0).ToDisplayString();
            ConfirmText = "Abonar";
            DetailText = null;
            return;
        }

        // The draft is priced by the same core calculator the real refund uses, so the shown total
        // matches what will be booked.
        var totals = SaleCalculator.Calculate(BuildDraft());
        // The refund's totals may come out negative, so magnitudes are used for display and for
        // the total handed back on confirm.
        TotalCents = Math.Abs(totals.TotalCents);
        TotalText = Money.FromCents(TotalCents).ToDisplayString();
        ConfirmText = "Abonar " + TotalText;

        // Lines as priced plus their share of the header's discount/tip.
        var extras = new List<string>();
        if (totals.DiscountCents != 0)
        {
            extras.Add("descuento del ticket −" + Money.FromCents(Math.Abs(totals.DiscountCents)).ToDisplayString());
        }

        if (totals.TipCents != 0)
        {
            extras.Add("propina " + Money.FromCents(Math.Abs(totals.TipCents)).ToDisplayString());
        }

        DetailText = extras.Count == 0 ? null : "Incluye " + string.Join(" y ", extras) + ".";
    }

    private bool CanConfirm() => HasSelection;

    [RelayCommand(CanExecute = nameof(CanConfirm))]
    private void Confirm() => Close(new RefundSelection(Requests, SelectedMethod?.Method ?? PaymentMethod.Cash, TotalCents, IsComplete));
}
