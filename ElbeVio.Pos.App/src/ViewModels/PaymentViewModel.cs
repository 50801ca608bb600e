/*
 * Collects payment for a sale draft in a full-screen dialog, then issues the sale through an
 * injected function and closes with the issued sale, the cash change and the print choice. The
 * constructor normalises the draft, with a fixed sale id, no payments and no tip, so that
 * BaseTotalCents excludes the tip. The tip, the prepaid amount and the payment mode then drive the
 * derived totals. OnTotalsChanged rebuilds the summary rows, the quick-cash buttons and the tip
 * buttons, then calls Recalculate, which refreshes the change, the remaining amount, the confirm
 * label and whether confirming is allowed. ConfirmAsync sends BuildDraft to the issuer and turns
 * any failure into Error.
 */
using System.Collections.ObjectModel;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Invoicing;
using ElbeVio.Pos.Core.Sales;
using ElbeVio.Pos.Core.Tax;
using ElbeVio.Pos.Data.Sales;
using ElbeVio.Pos.Sync;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>
/// Pantalla full screen para cobrar un ticket: resumen (líneas, IVA, total) a la
/// izquierda y, a la derecha, cómo se cobra — en efectivo (con dar el cambio),
/// con tarjeta o de otra forma (Bizum, transferencia…), con el opcional de factura —
/// y el cobro en varios medios partiendo la cuenta. Se usa igual para la mesa (pide/cobra)
/// y para la venta de mostrador.
///
/// Cuando la venta es de un cliente con datos fiscales, sale una factura completa (F1) en
/// lugar del ticket simplificado.
/// </summary>
public sealed partial class PaymentViewModel : DialogViewModel<PaymentOutcome>, IKeypadHost
{
    // Billetes/redondeos que se ponen más a mano, por import.
    private static readonly long[] QuickSteps = { 500, 1000, 2000, 5000, 10000 };

    /// <summary>
    /// Keys shared by TipOptions and TipFor. TipOtherKey also marks a tip carried in by the draft
    /// or typed in the amount dialog, and TipFor returns null for it.
    /// </summary>
    private const string TipRoundKey = "round";
    private const string TipOtherKey = "other";

    /// <summary>
    /// The keypad types into Tendered in cash mode and into SplitAmount in split mode. In card and
    /// other modes there is nothing to type, so it returns null.
    /// </summary>
    public NumericEntry? KeypadEntry => Mode switch
    {
        PaymentMode.Cash => Tendered,
        PaymentMode.Split => SplitAmount,
        _ => null,
    };

    /// <summary>Tres importes redondos justo por encima del total.</summary>
    public static IReadOnlyList<long> SuggestedCash(long totalCents)
    {
        // Each quick step yields the next multiple strictly above the total; duplicates are
        // skipped.
        List<long> result = [];
        foreach (long step in QuickSteps)
        {
            // Example: for a total of 1234, the steps give 1500, 2000, 2000 (skipped as a
            // duplicate), 5000 and 10000. For an exact multiple such as 1000, the 1000 step gives
            // 2000 and never 1000 itself.
            long up = ((totalCents / step) + 1) * step;
            if (up > totalCents && !result.Contains(up))
            {
                result.Add(up);
            }
        }

        // Sorted ascending and cut to the three smallest, so 1234 gives 1500, 2000 and 5000.
        return result.OrderBy(x => x).Take(3).ToList();
    }

    public ObservableCollection<SummaryRow> TaxRows { get; } = new();

    public ObservableCollection<QuickCashOptionViewModel> QuickCash { get; } = new();

    public ObservableCollection<SplitPartViewModel> SplitParts { get; } = new();

    /// <summary>
    /// Issues the sale; ConfirmAsync treats a null result as no outcome and leaves the dialog open.
    /// </summary>
    private readonly Func<SaleDraft, Task<IssuedSale>> _issue;
    private readonly IOverlayService? _overlay;
    /// <summary>
    /// Kept unclamped; PrepaidCents clamps it against the current document total on every read, so
    /// a tip change can change the prepaid amount actually used.
    /// </summary>
    private readonly long _requestedPrepaidCents;
    private SaleDraft _draft;
    /// <summary>
    /// Amounts of the equal-split plan, and the index of the part currently prefilled in
    /// SplitAmount.
    /// </summary>
    private IReadOnlyList<long>? _equalPlan;
    private int _equalIndex;
    /// <summary>
    /// Set only while AddSplit adds a planned part, so the SplitParts change handler does not
    /// discard the plan it is following.
    /// </summary>
    private bool _addingPlannedPart;
    private long _tipCents;
    /// <summary>
    /// Tip option shown as selected; null whenever the tip is zero.
    /// </summary>
    private string? _tipKey;

    // Datos del receptor pendientes de sellar. Son los que se
    // guardan y se dan desglosados (nombre/NIF/dirección) — no el texto ya armado.
    private RecipientInput? _recipientInput;
    /// <summary>
    /// Supplies the customer options to the invoice dialog and receives what the dialog saved.
    /// </summary>
    private readonly InvoiceCustomerService? _invoiceCustomers;
    private TicketCustomer? _invoiceCustomer;

    public PaymentViewModel(
        string title,
        SaleDraft draft,
        Func<SaleDraft, Task<IssuedSale>> issue,
        string? subtitle = null,
        long prepaidCents = 0,
        IOverlayService? overlay = null,
        bool printByDefault = true,
        RecipientInput? recipientPreset = null,
        InvoiceCustomerService? invoiceCustomers = null,
        TicketCustomer? customer = null)
    {
        _recipientInput = recipientPreset;
        _invoiceCustomers = invoiceCustomers;
        _invoiceCustomer = customer;
        // The draft is checked before anything reads it.
        ArgumentNullException.ThrowIfNull(draft);
        Title = title;
        Subtitle = subtitle;
        _overlay = overlay;
        // A negative prepaid amount is treated as zero.
        _requestedPrepaidCents = Math.Max(0, prepaidCents);
        // Payments are cleared and the tip zeroed so the core calculation gives the sale total
        // without tip. Both are put back by BuildDraft. A missing SaleId is generated once, so
        // every retry sends the same id.
        _draft = draft with
        {
            SaleId = draft.SaleId ?? PosIds.New(),
            Payments = Array.Empty<SalePaymentDraft>(),
            TipCents = 0,
        };
        _issue = issue;
        // El total de la venta (líneas con IVA incluido) es el que fija el cálculo del
        // núcleo; la propina se suma aparte (sin IVA) y no cuenta como venta.
        BaseTotalCents = SaleCalculator.Calculate(_draft).TotalCents;
        // Taken from the incoming draft, because _draft has already had its tip set to zero.
        _tipCents = Math.Max(0, draft.TipCents);
        Recipient = draft.Recipient;
        PrintReceipt = printByDefault;

        // Typing recalculates the change; submitting from the keypad tries to confirm.
        Tendered = NumericEntry.ForMoney();
        Tendered.Changed += (_, _) => Recalculate();
        Tendered.Submitted += (_, _) => TryConfirm();

        SplitAmount = NumericEntry.ForMoney();
        // The split amount only affects the display; a part is added by the AddSplit commands, not
        // by submitting.
        SplitAmount.Changed += (_, _) => Recalculate();

        // Line summaries show the quantity as an absolute value and the modifiers joined with " ·
        // ".
        SaleTotals totals = SaleCalculator.Calculate(_draft);
        SummaryLines = totals.Lines.Select(l => new PaymentLineViewModel(
            Math.Abs(l.Quantity).ToString(System.Globalization.CultureInfo.InvariantCulture),
            l.Draft.Name,
            string.Join(" · ", l.Draft.Modifiers.Select(m => m.Name)),
            DisplayText.Plain(l.TotalCents))).ToList();

        TipOptions =
        [
            new TipOptionViewModel(TipRoundKey, "Redondear", this),
            new TipOptionViewModel("eur100", "+1 €", this),
            new TipOptionViewModel("eur200", "+2 €", this),
            new TipOptionViewModel("pct5", "5 %", this),
            new TipOptionViewModel("pct10", "10 %", this),
            new TipOptionViewModel(TipOtherKey, "Otra", this),
        ];
        // Offers plans of 2, 3, 4 and 5 parts, the same range StartEqualSplit clamps to.
        EqualSplitOptions = Enumerable.Range(2, 4).Select(n => new EqualSplitOptionViewModel(n, this)).ToList();

        // Cualquier cambio manual de los reparos rompe el plan de reparto por igual.
        SplitParts.CollectionChanged += (_, _) =>
        {
            // Removing a part, or adding one outside a plan, drops the plan; Recalculate runs in
            // every case.
            if (!_addingPlannedPart)
            {
                ClearEqualPlan();
            }

            Recalculate();
        };

        // A tip carried in the draft appears under the "Other" option.
        _tipKey = _tipCents > 0 ? TipOtherKey : null;
        // Must run after Tendered, SplitAmount and TipOptions exist, because it refreshes all of
        // them.
        OnTotalsChanged();
    }

    public override string Title { get; }

    public override double PanelWidth => 900;

    public override bool IsFullScreen => true;

    public string? Subtitle { get; }

    public bool HasSubtitle => !string.IsNullOrWhiteSpace(Subtitle);

    public IReadOnlyList<PaymentLineViewModel> SummaryLines { get; }

    public string DocumentTotalText => Money.FromCents(DocumentTotalCents).ToDisplayString();

    public string PendingLabel => IsFree
        ? "Nada pendiente de cobro"
        : HasPrepaid
            ? "Pendiente de cobro (ya pagado a cuenta: " + Money.FromCents(PrepaidCents).ToDisplayString() + ")"
            : "Pendiente de cobro";

    /// <summary>Identificador de la venta: se reutiliza si el cobro falla y se reintenta.</summary>
    public string? SaleId => _draft.SaleId;

    public string? CustomerId => _draft.Customer?.CustomerId;

    /// <summary>Total de la venta (líneas con IVA), sin propina.</summary>
    public long BaseTotalCents { get; }

    public long TipCents => _tipCents;

    public bool HasTip => _tipCents > 0;

    public string TipText => HasTip ? "Propina " + Money.FromCents(_tipCents).ToDisplayString() : "Sin propina";

    /// <summary>Total del documento: venta + propina. Es lo que cobra y lo que se factura.</summary>
    public long DocumentTotalCents => BaseTotalCents + _tipCents;

    /// <summary>
    /// Clamped to between zero and the document total. Example: 3000 requested against a 2500 total
    /// gives 2500, so TotalCents is 0 and IsFree is true.
    /// </summary>
    public long PrepaidCents => Math.Clamp(_requestedPrepaidCents, 0, Math.Max(0, DocumentTotalCents));

    public bool HasPrepaid => PrepaidCents > 0;

    public string PrepaidText => "Total " + Money.FromCents(DocumentTotalCents).ToDisplayString()
        + " · ya pagado " + Money.FromCents(PrepaidCents).ToDisplayString();

    /// <summary>
    /// Amount still to collect in this dialog, after subtracting what was paid on account.
    /// </summary>
    public long TotalCents => DocumentTotalCents - PrepaidCents;

    public string TotalText => Money.FromCents(TotalCents).ToDisplayString();

    public bool IsFree => TotalCents == 0;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsCash))]
    [NotifyPropertyChangedFor(nameof(IsCard))]
    [NotifyPropertyChangedFor(nameof(IsOther))]
    [NotifyPropertyChangedFor(nameof(IsSplit))]
    public partial PaymentMode Mode { get; set; }

    public bool IsCash => Mode == PaymentMode.Cash;

    public bool IsCard => Mode == PaymentMode.Card;

    public bool IsOther => Mode == PaymentMode.Other;

    public bool IsSplit => Mode == PaymentMode.Split;

    public NumericEntry Tendered { get; }

    /// <summary>Lo que entrega el cliente; sin teclear nada, el importe exacto.</summary>
    public long EffectiveTenderedCents => Tendered.IsEmpty ? TotalCents : Tendered.Cents;

    public string TenderedText => Tendered.IsEmpty
        ? TotalText + " (exacto)"
        : Tendered.Display;

    public string TenderedDisplay => Tendered.IsEmpty ? TotalText : Tendered.Display;

    [ObservableProperty]
    public partial string ChangeText { get; private set; } = string.Empty;

    [ObservableProperty]
    public partial bool TenderedShort { get; private set; }

    /// <summary>Importe de la parte que se está añadiendo a mano.</summary>
    public NumericEntry SplitAmount { get; }

    public IReadOnlyList<EqualSplitOptionViewModel> EqualSplitOptions { get; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasEqualSplit))]
    public partial string? EqualSplitText { get; private set; }

    public bool HasEqualSplit => EqualSplitText is not null;

    /// <summary>Lo que queda por pagar.</summary>
    [ObservableProperty]
    public partial long RemainingCents { get; private set; }

    [ObservableProperty]
    public partial string RemainingText { get; private set; } = string.Empty;

    public IReadOnlyList<TipOptionViewModel> TipOptions { get; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsInvoice), nameof(InvoiceText), nameof(InvoiceButtonText))]
    public partial InvoiceRecipient? Recipient { get; private set; }

    /// <summary>
    /// The invoice path is chosen only by having a recipient; clearing it falls back to the
    /// simplified ticket.
    /// </summary>
    public bool IsInvoice => Recipient is not null;

    public string? InvoiceText
    {
        get
        {
            InvoiceRecipient? recipient = Recipient;
            return recipient is null ? null : "Factura a " + recipient.Name + " · " + recipient.Nif;
        }
    }

    public string InvoiceButtonText => IsInvoice ? "Cambiar datos" : "Factura";

    [ObservableProperty]
    public partial bool PrintReceipt { get; set; }

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ConfirmCommand))]
    public partial bool IsBusy { get; set; }

    [ObservableProperty]
    public partial string? BusyText { get; set; }

    [ObservableProperty]
    public partial string? Error { get; set; }

    [ObservableProperty]
    public partial string ConfirmText { get; private set; } = string.Empty;

    [RelayCommand]
    private void SelectCash() => Mode = PaymentMode.Cash;

    [RelayCommand]
    private void SelectCard() => Mode = PaymentMode.Card;

    [RelayCommand]
    private void SelectOther() => Mode = PaymentMode.Other;

    [RelayCommand]
    private void SelectSplit() => Mode = PaymentMode.Split;

    [RelayCommand]
    private void AddSplitCash() => AddSplit(PaymentMethod.Cash);

    [RelayCommand]
    private void AddSplitCard() => AddSplit(PaymentMethod.Card);

    [RelayCommand]
    private void AddSplitOther() => AddSplit(PaymentMethod.Other);

    [RelayCommand]
    private void ShowReceipt() => PrintReceipt = true;

    [RelayCommand]
    private void NoReceipt() => PrintReceipt = false;

    /// <summary>Fija la propina; si no es 0 se marca la opción que la generó.</summary>
    public void SetTip(long cents, string key = TipOtherKey)
    {
        // The tip is clamped to between 0 and 99,999,999 cents.
        _tipCents = Math.Clamp(cents, 0, 99_999_999);
        // The option key is kept only for a non-zero tip, so a zero tip deselects every option.
        _tipKey = _tipCents > 0 ? key : null;
        Error = null;
        OnTotalsChanged();
    }

    /// <summary>El importe relativo según la opción; null si hoy da 0.
    /// Se recalcula al abrir, con el total vigente.</summary>
    public long? TipFor(string key) => key switch
    {
        TipRoundKey => PaymentMath.RoundUpTip(BaseTotalCents) is var round and > 0 ? (long?)round : null,
        "eur100" => 100,
        "eur200" => 200,
        "pct5" => PaymentMath.PercentTip(BaseTotalCents, 5) is var pct5 and > 0 ? (long?)pct5 : null,
        "pct10" => PaymentMath.PercentTip(BaseTotalCents, 10) is var pct10 and > 0 ? (long?)pct10 : null,
        _ => null,
    };

    internal async Task ApplyTipOptionAsync(TipOptionViewModel option)
    {
        // Tapping the selected option again removes the tip.
        if (option.IsSelected)
        {
            SetTip(0);
            return;
        }

        if (option.Key == TipOtherKey)
        {
            // Without an overlay service, the "Other" option cannot ask for an amount and does
            // nothing.
            if (_overlay is null)
            {
                return;
            }

            // The dialog is prefilled with the current tip, if any. Resuming on the captured
            // context keeps SetTip, which updates bound properties, on the UI thread.
            long? amount = await _overlay.ShowAsync(new AmountDialogViewModel(
                "Propina",
                "Importe de la propina. No lleva IVA y se suma al total ("
                + Money.FromCents(BaseTotalCents).ToDisplayString() + ").",
                "Añadir propina",
                _tipCents > 0 ? _tipCents : null)).ConfigureAwait(true);

            // Cancelling the dialog leaves the current tip untouched.
            if (amount is { } cents)
            {
                SetTip(cents, TipOtherKey);
            }

            return;
        }

        // An option whose amount is currently zero leaves the tip unchanged.
        if (TipFor(option.Key) is { } relative)
        {
            SetTip(relative, option.Key);
        }
    }

    [RelayCommand]
    private void RemoveTip() => SetTip(0);

    /// <summary>Emite la factura completa a este receptor.</summary>
    public void SetRecipient(InvoiceRecipient? recipient)
    {
        Recipient = recipient;
        Error = null;
        // The recipient does not change any amount, so Recalculate is enough to refresh the
        // confirm label.
        Recalculate();
    }

    [RelayCommand]
    private async Task EditInvoiceAsync()
    {
        if (_overlay is null)
        {
            return;
        }

        // The dialog reopens with the last raw input and with the customer options for this user
        // and current customer.
        InvoiceRecipientDialogViewModel dialog = new(
            "Factura completa",
            "Datos fiscales del cliente. Se emite una factura (F1) en lugar del ticket simplificado.",
            "Usar estos datos",
            _recipientInput,
            _invoiceCustomers?.Options(_draft.TpvUserId, _invoiceCustomer));

        InvoiceRecipient? recipient = await _overlay.ShowAsync(dialog).ConfigureAwait(true);
        if (recipient is not null)
        {
            // The raw input is remembered for the next time the dialog opens.
            _recipientInput = dialog.Input;
            // Guardarle la ficha nueva NO depende de que al final se emita la factura:
            // no confirmar no devuelve el dinero ni descarta el trabajo.
            _invoiceCustomers?.Report(dialog);

            // Only a saved customer that has an id replaces the current customer.
            if (dialog.SavedCustomer is { CustomerId: { } savedId } saved)
            {
                _invoiceCustomer = saved;
                // Sin pedido guardado, la venta lleva el cliente: el borrador se cierra con
                // él y el servidor emite la factura a la ficha, no al texto libre.
                // Con pedido, este le gana (su COALESCE).
                if (_draft.ServerOrderId is null)
                {
                    _draft = _draft with
                    {
                        Customer = (_draft.Customer ?? new SaleCustomer()) with { CustomerId = savedId },
                    };
                }
            }

            SetRecipient(recipient);
        }
    }

    [RelayCommand]
    private void RemoveInvoice() => SetRecipient(null);

    private void AddSplit(PaymentMethod method)
    {
        // With nothing typed, the part takes everything still remaining. Example: total 3000 with
        // a 1000 part already added gives 2000.
        long amount = SplitAmount.IsEmpty ? RemainingCents : SplitAmount.Cents;
        if (amount <= 0)
        {
            return;
        }

        // A part larger than what remains is rejected with a message and is not added.
        if (amount > RemainingCents)
        {
            Error = "Solo faltan " + RemainingText + ".";
            return;
        }

        Error = null;
        // CollectionChanged fires during Add, so the flag must be set before it; finally clears
        // the flag even if the add throws.
        _addingPlannedPart = _equalPlan is not null;
        try
        {
            // A part removes itself through this callback, which fires CollectionChanged and so
            // drops any equal plan.
            SplitParts.Add(new SplitPartViewModel(method, amount, p => SplitParts.Remove(p)));
        }
        finally
        {
            _addingPlannedPart = false;
        }

        if (_equalPlan is not null)
        {
            // The plan ends after its last part or once nothing remains; otherwise the next part
            // is prefilled.
            _equalIndex++;
            if (_equalIndex >= _equalPlan.Count || RemainingCents <= 0)
            {
                ClearEqualPlan();
                SplitAmount.Clear();
            }
            else
            {
                PrefillEqualPart();
            }

            return;
        }

        SplitAmount.Clear();
    }

    public void StartEqualSplit(int parts)
    {
        // Switches to split mode even when nothing remains, but builds no plan in that case.
        Mode = PaymentMode.Split;
        if (RemainingCents <= 0)
        {
            return;
        }

        // The part count is clamped to 2–5, and the option whose Parts matches the plan length is
        // marked selected.
        _equalPlan = PaymentMath.EqualParts(RemainingCents, Math.Clamp(parts, 2, 5));
        _equalIndex = 0;
        Error = null;
        foreach (EqualSplitOptionViewModel option in EqualSplitOptions)
        {
            option.IsSelected = option.Parts == _equalPlan.Count;
        }

        PrefillEqualPart();
    }

    private void PrefillEqualPart()
    {
        if (_equalPlan is null)
        {
            return;
        }

        // The last part takes exactly what remains, so the parts add up to the total even if the
        // tip changed during the plan. Earlier parts are capped at the remaining amount.
        long amount = _equalIndex == _equalPlan.Count - 1
            ? RemainingCents
            : Math.Min(_equalPlan[_equalIndex], RemainingCents);
        SplitAmount.SetCents(amount);
        EqualSplitText = $"Parte {_equalIndex + 1} de {_equalPlan.Count} · {Money.FromCents(amount).ToDisplayString()}";
    }

    private void ClearEqualPlan()
    {
        _equalPlan = null;
        _equalIndex = 0;
        EqualSplitText = null;
        foreach (EqualSplitOptionViewModel option in EqualSplitOptions)
        {
            option.IsSelected = false;
        }
    }

    internal void ApplyQuickCash(long cents) => Tendered.SetCents(cents);

    private void OnTotalsChanged()
    {
        // La propina se refleja en el resumen (los botones calculan con el mismo
        // método, así que quedan alineados).
        SaleTotals totals = SaleCalculator.Calculate(_draft with { TipCents = _tipCents });

        TaxRows.Clear();
        if (totals.DiscountCents != 0)
        {
            // The discount is shown as its magnitude with a leading minus sign.
            TaxRows.Add(new SummaryRow("Descuento", "−" + Money.FromCents(Math.Abs(totals.DiscountCents)).ToDisplayString(), false));
        }

        TaxRows.Add(new SummaryRow("Base imponible", Money.FromCents(totals.Breakdown.Entries.Sum(e => e.BaseCents)).ToDisplayString(), false));
        // Rates are listed ascending and formatted in Spanish style, so 10.5 shows as "10,5" and
        // 21 as "21".
        foreach (TaxBreakdownEntry entry in totals.Breakdown.Entries.OrderBy(e => e.TaxRate))
        {
            TaxRows.Add(new SummaryRow(
                "IVA " + entry.TaxRate.ToString("0.##", System.Globalization.CultureInfo.GetCultureInfo("es-ES")) + " %",
                Money.FromCents(entry.TaxCents).ToDisplayString(),
                false));
        }

        // La propina aparece sumada al total y se nota sin IVA (no es venta).
        if (totals.TipCents != 0)
        {
            TaxRows.Add(new SummaryRow("Propina (sin IVA)", Money.FromCents(totals.TipCents).ToDisplayString(), false));
        }

        // The exact-amount option comes first. The euro labels use integer division, which is
        // exact because the suggestions are multiples of 500 cents.
        QuickCash.Clear();
        QuickCash.Add(new QuickCashOptionViewModel("Justo", TotalCents, this, true));
        foreach (long suggested in SuggestedCash(TotalCents))
        {
            QuickCash.Add(new QuickCashOptionViewModel($"{suggested / 100} €", suggested, this, false));
        }

        foreach (TipOptionViewModel option in TipOptions)
        {
            // Each tip button receives the selected key and its current amount, or null when that
            // amount is zero.
            option.Refresh(_tipKey, TipFor(option.Key));
        }

        // These are computed properties without generated notifications, so each is raised here by
        // hand.
        OnPropertyChanged(nameof(TipCents));
        OnPropertyChanged(nameof(HasTip));
        OnPropertyChanged(nameof(TipText));
        OnPropertyChanged(nameof(DocumentTotalCents));
        OnPropertyChanged(nameof(DocumentTotalText));
        OnPropertyChanged(nameof(PrepaidCents));
        OnPropertyChanged(nameof(HasPrepaid));
        OnPropertyChanged(nameof(PrepaidText));
        OnPropertyChanged(nameof(TotalCents));
        OnPropertyChanged(nameof(TotalText));
        OnPropertyChanged(nameof(IsFree));
        OnPropertyChanged(nameof(PendingLabel));
        // Runs after the notifications, since the change and remaining amounts depend on
        // TotalCents.
        Recalculate();
        // A tip change moves TotalCents, so the last planned part is prefilled again to cover the
        // new remainder.
        if (_equalPlan is not null && _equalIndex == _equalPlan.Count - 1)
        {
            PrefillEqualPart();
        }
    }

    private void Recalculate()
    {
        // With nothing typed, EffectiveTenderedCents equals TotalCents, so the change is zero.
        // Example: a 2350 total with 2000 tendered gives -350, shown as 350 cents missing.
        long difference = EffectiveTenderedCents - TotalCents;
        TenderedShort = difference < 0;
        ChangeText = TenderedShort ? "Faltan " + Money.FromCents(-difference).ToDisplayString() : Money.FromCents(difference).ToDisplayString();
        OnPropertyChanged(nameof(TenderedText));
        OnPropertyChanged(nameof(EffectiveTenderedCents));
        OnPropertyChanged(nameof(TenderedDisplay));

        foreach (QuickCashOptionViewModel quick in QuickCash)
        {
            // Lets each quick-cash button highlight itself when it matches the amount typed.
            quick.Refresh(Tendered.IsEmpty, Tendered.Cents);
        }

        // Can go negative: parts are checked against the remainder only when added, and lowering
        // the tip afterwards shrinks the total. That case produces the "Sobran" label.
        RemainingCents = TotalCents - SplitParts.Sum(p => p.AmountCents);
        RemainingText = Money.FromCents(RemainingCents).ToDisplayString();

        ConfirmText = IsFree
            ? HasPrepaid ? "Emitir ticket (ya pagado)" : "Emitir invitación"
            : Mode switch
            {
                PaymentMode.Cash => "Cobrar " + TotalText,
                PaymentMode.Card => "Cobrado con tarjeta · " + TotalText,
                PaymentMode.Other => "Cobrado · " + TotalText,
                _ when RemainingCents == 0 => "Cobrar " + TotalText,
                _ when RemainingCents > 0 => "Faltan " + RemainingText,
                _ => "Sobran " + Money.FromCents(-RemainingCents).ToDisplayString(),
            };

        ConfirmCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// A free sale can always be confirmed. Cash needs enough tendered. Split needs at least one
    /// part and an exact cover. Card and other always allow confirming unless busy.
    /// </summary>
    private bool CanConfirm() => !IsBusy && (IsFree || Mode switch
    {
        PaymentMode.Cash => !TenderedShort,
        PaymentMode.Split => RemainingCents == 0 && SplitParts.Count > 0,
        _ => true,
    });

    /// <summary>Los cobros de esta venta, con el cambio ya calculado para el efectivo.</summary>
    public IReadOnlyList<SalePaymentDraft> BuildPayments()
    {
        List<SalePaymentDraft> payments = [];
        // The prepaid amount goes first, as its own payment.
        if (PrepaidCents > 0)
        {
            // Va SIEMPRE con método Other aunque el servidor original guardara Bizum,
            // transferencia o ticket restaurante: este cobro posterior no conoce el
            // medio real de aquel cobro. Convertirlo a Cash
            // registraría caja y cambio para un importe pagado por otra vía.
            payments.Add(new SalePaymentDraft(PaymentMethod.Other, PrepaidCents, null, null));
        }

        // A free sale carries only the prepaid payment, or no payment at all when nothing was
        // prepaid.
        if (IsFree)
        {
            return payments;
        }

        // Only plain cash passes the tendered amount, leaving the issuer to work out the change.
        // Split parts carry none, so cash parts in a split have no change.
        payments.AddRange(Mode switch
        {
            PaymentMode.Cash => [new SalePaymentDraft(PaymentMethod.Cash, TotalCents, EffectiveTenderedCents, null)],
            PaymentMode.Card => [new SalePaymentDraft(PaymentMethod.Card, TotalCents, null, null)],
            PaymentMode.Other => [new SalePaymentDraft(PaymentMethod.Other, TotalCents, null, null)],
            _ => SplitParts.Select(p => new SalePaymentDraft(p.Method, p.AmountCents, null, null)).ToList(),
        });
        return payments;
    }

    /// <summary>
    /// Puts back the tip and the recipient that the constructor stripped, and the freshly built
    /// payments.
    /// </summary>
    public SaleDraft BuildDraft() => _draft with
    {
        Payments = BuildPayments(),
        TipCents = _tipCents,
        Recipient = Recipient,
    };

    private void TryConfirm()
    {
        // Keypad submission goes through the same CanConfirm rule as the button.
        if (ConfirmCommand.CanExecute(null))
        {
            ConfirmCommand.Execute(null);
        }
    }

    [RelayCommand(CanExecute = nameof(CanConfirm))]
    private async Task ConfirmAsync()
    {
        // While busy, confirming is disabled and OnIsBusyChanged also disables cancel.
        IsBusy = true;
        Error = null;
        BusyText = IsInvoice ? "Emitiendo factura…" : "Emitiendo ticket…";
        try
        {
            // A fresh draft is built on each attempt, always with the same SaleId.
            IssuedSale? issued = await _issue(BuildDraft());
            if (issued is null)
            {
                return;
            }

            // The change is read back from the issued sale: the sum of ChangeCents over its cash
            // payments, with missing values counted as zero.
            long change = issued.Sale.Payments.Where(p => p.Method == PaymentMethod.Cash).Sum(p => p.ChangeCents ?? 0);
            Close(new PaymentOutcome(issued, change, PrintReceipt));
        }
        catch (PosApiException exception)
        {
            // API errors are mapped by code; other PosException errors show their message. Any
            // other exception is not caught here.
            Error = DescribeOnlineError(exception);
        }
        catch (PosException exception)
        {
            Error = exception.Message;
        }
        finally
        {
            // Runs after Close as well as after a failure.
            IsBusy = false;
            BusyText = null;
        }
    }

    /// <summary>Qué le decimos al usuario según el error: no todos los fallos de red valen
    /// lo mismo. Público y pura para la prueba de producto.</summary>
    public static string DescribeOnlineError(PosApiException ex)
    {
        ArgumentNullException.ThrowIfNull(ex);
        // CHARGE_UNCONFIRMED shows the server message unchanged; unknown codes include the code in
        // the text.
        return ex.Code switch
        {
            "ORDER_CONFLICT" => "La cuenta ha cambiado o ya está cobrada: " + ex.Message
                + " No se ha emitido ningún ticket. Vuelve a cargarla.",
            "NETWORK_ERROR" or "TIMEOUT" => "Sin respuesta del servidor. No se ha cobrado ni emitido "
                + "nada: vuelve a intentarlo cuando haya conexión.",
            "DEVICE_REVOKED" => "Este equipo ha sido revocado en el panel. Vuelve a emparejarlo.",
            "CHARGE_UNCONFIRMED" => ex.Message,
            _ => $"El servidor no ha aceptado el cobro ({ex.Code}): {ex.Message}"
                + " No se ha emitido ningún ticket.",
        };
    }

    partial void OnModeChanged(PaymentMode value)
    {
        // A stale error is cleared, and Recalculate refreshes the confirm label for the new mode.
        Error = null;
        Recalculate();
    }

    /// <summary>
    /// The dialog cannot be cancelled while an issue is in progress.
    /// </summary>
    partial void OnIsBusyChanged(bool value) => CanCancel = !value;
}

/// <summary>Forma de cobro elegida en el diálogo.</summary>
public enum PaymentMode
{
    Cash,
    Card,
    Other,
    /// <summary>
    /// The only mode that can produce several payments, one per entry in SplitParts.
    /// </summary>
    Split,
}
