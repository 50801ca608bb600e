/*
 * A cash-count dialog model in which the user enters how many bills and coins of each euro
 * denomination are in the drawer. The owning dialog model builds one row model per denomination
 * and passes each row a callback to its own SelectRow. Each time the numeric entry changes, the
 * new value is written into the selected row's count. Each count change triggers a recalculation
 * of the total, the confirm label and, when an expected amount was given, the difference. On
 * confirm, the rows' counts become a CashCount that is handed back to the dialog's caller.
 */
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Cash;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>One denomination line in the cash count — value, how many, and the subtotal.</summary>
public sealed partial class DenominationRowViewModel : ObservableObject
{
    /// <summary>
    /// Callback to the owning dialog, so the owner can move the selection across all rows in one
    /// place.
    /// </summary>
    private readonly Action<DenominationRowViewModel> select;

    public DenominationRowViewModel(CashDenomination denomination, Action<DenominationRowViewModel> select)
    {
        this.select = select;
        Denomination = denomination;
    }

    public CashDenomination Denomination { get; }

    public string Label => Denomination.Label;

    public long ValueCents => Denomination.ValueCents;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CountText), nameof(SubtotalText), nameof(HasCount))]
    public partial int Count { get; set; }

    public bool HasCount => Count > 0;

    public string CountText => Count.ToString(System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// The subtotal is computed in cents as a long, for example 2000 × 3 = 6000, before it is
    /// formatted.
    /// </summary>
    public string SubtotalText => Money.FromCents(ValueCents * Count).ToDisplayString();

    [ObservableProperty]
    public partial bool IsSelected { get; set; }

    [RelayCommand]
    private void Select() => select(this);
}

/// <summary>The detailed cash count: entering how many bills and coins of each denomination are in
/// the drawer. Tapping a row selects it for the keypad, which sets that row's count.</summary>
public sealed partial class CashCountDialogViewModel : DialogViewModel<CashCount>, IKeypadHost
{
    /// <summary>
    /// Set only while SelectRow clears the entry, so any Changed event raised by that clear does
    /// not overwrite the newly selected row's count.
    /// </summary>
    private bool _syncing;

    public CashCountDialogViewModel(string title, CashCount? initial = null, long? expectedCents = null)
    {
        Title = title;
        ExpectedCents = expectedCents;
        Entry = NumericEntry.ForDigits(4);
        // Initial counts are set in the object initializer, before the PropertyChanged handlers
        // below are attached, which is why Recalculate is called explicitly at the end.
        Rows = CashDenominations.Euro
            .Select(d => new DenominationRowViewModel(d, SelectRow)
            {
                Count = initial?.CountOf(d.ValueCents) ?? 0,
            })
            .ToList();
        Bills = Rows.Where(r => r.Denomination.IsBill).ToList();
        Coins = Rows.Where(r => !r.Denomination.IsBill).ToList();
        foreach (DenominationRowViewModel row in Rows)
        {
            row.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(DenominationRowViewModel.Count))
                {
                    Recalculate();
                }
            };
        }

        // The keypad drives the selected row.
        Entry.Changed += (_, _) =>
        {
            if (!_syncing && Selected is not null)
            {
                // The count is capped at 9999 before the cast to int, so a larger entry number
                // never overflows the row's count.
                Selected.Count = (int)Math.Min(Entry.Number, 9999);
            }
        };
        // Submitting on the keypad moves to the next row, which lets the user enter the counts in
        // sequence.
        Entry.Submitted += (_, _) => SelectNext();

        // This requires the denomination list to be non-empty.
        SelectRow(Rows[0]);
        Recalculate();
    }

    public override string Title { get; }

    public override double PanelWidth => 940;

    /// <summary>The count sheet's numeric entry, surfaced as the keypad host contract.</summary>
    public NumericEntry KeypadEntry => Entry;

    public NumericEntry Entry { get; }

    public IReadOnlyList<DenominationRowViewModel> Rows { get; }

    /// <summary>The bill rows — the count's left column.</summary>
    public IReadOnlyList<DenominationRowViewModel> Bills { get; }

    /// <summary>The coin rows — the count's right column.</summary>
    public IReadOnlyList<DenominationRowViewModel> Coins { get; }

    /// <summary>The expected total the difference is shown against (null = no difference shown).</summary>
    public long? ExpectedCents { get; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedTitle))]
    public partial DenominationRowViewModel? Selected { get; private set; }

    public string SelectedTitle => Selected is null
        ? string.Empty
        : Selected.Denomination.IsBill ? $"Billetes de {Selected.Label}" : $"Monedas de {Selected.Label}";

    [ObservableProperty]
    public partial long TotalCents { get; private set; }

    [ObservableProperty]
    public partial string TotalText { get; private set; } = string.Empty;

    [ObservableProperty]
    public partial string ConfirmText { get; private set; } = string.Empty;

    [ObservableProperty]
    public partial string DifferenceText { get; private set; }

    /// <summary>The count currently entered.</summary>
    public CashCount Count => CashCount.From(Rows.Select(r => new KeyValuePair<long, int>(r.ValueCents, r.Count)));

    public void SelectRow(DenominationRowViewModel row)
    {
        ArgumentNullException.ThrowIfNull(row);
        foreach (DenominationRowViewModel r in Rows)
        {
            // This leaves exactly one row marked as selected, matched by reference.
            r.IsSelected = ReferenceEquals(r, row);
        }

        Selected = row;
        _syncing = true;
        Entry.Clear();
        _syncing = false;
    }

    /// <summary>
    /// Single throws if no row, or more than one row, has this value.
    /// </summary>
    public void SetCount(long valueCents, int count) => Rows.Single(r => r.ValueCents == valueCents).Count = count;

    [RelayCommand]
    private void SelectNext()
    {
        // The index wraps around, so the last row moves to row 0, and with nothing selected (−1)
        // the first row is selected.
        int index = Selected is null ? -1 : Rows.ToList().IndexOf(Selected);
        SelectRow(Rows[(index + 1) % Rows.Count]);
    }

    [RelayCommand]
    private void ClearAll()
    {
        foreach (DenominationRowViewModel row in Rows)
        {
            row.Count = 0;
        }

        // Each reset of a count triggers Recalculate through the row handlers, so the total ends
        // at 0.
        SelectRow(Rows[0]);
    }

    /// <summary>
    /// Closes the dialog with a snapshot of the counts currently on the rows.
    /// </summary>
    [RelayCommand]
    private void Confirm() => Close(Count);

    private void Recalculate()
    {
        // For example, two 1000-cent bills plus three 50-cent coins give 2150.
        TotalCents = Rows.Sum(r => r.ValueCents * r.Count);
        TotalText = Money.FromCents(TotalCents).ToDisplayString();
        ConfirmText = $"Usar {TotalText}";
        // When no expected amount was given, no difference text is set.
        DifferenceText = ExpectedCents is { } e
            ? CashViewModel.DifferenceText(TotalCents - e)
            : null!;
    }
}
