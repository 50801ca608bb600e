using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>
/// Dialogo de cierre de caja (Z). El cajero cuenta los billetes/monedas del
/// cajón y el sistema lo compara con el efectivo esperado; la diferencia
/// (sobrante o faltante) se muestra antes de confirmar.
/// </summary>
public sealed partial class CloseCashDialogViewModel : DialogViewModel<long?>, IKeypadHost
{
    private readonly System.Func<ElbeVio.Pos.Core.Cash.CashCount, System.Threading.Tasks.Task<ElbeVio.Pos.Core.Cash.CashCount>>? _countCash;
    private readonly System.Func<string?, System.Threading.Tasks.Task<string?>>? _editNotes;
    private bool _touched;

    public NumericEntry? KeypadEntry => Counted;

    public CloseCashDialogViewModel(
        ZReport preview,
        System.Func<ElbeVio.Pos.Core.Cash.CashCount, System.Threading.Tasks.Task<ElbeVio.Pos.Core.Cash.CashCount>>? countCash = null,
        System.Func<string?, System.Threading.Tasks.Task<string?>>? editNotes = null,
        string? openAccountsWarning = null)
    {
        System.ArgumentNullException.ThrowIfNull(preview);
        _countCash = countCash;
        _editNotes = editNotes;
        // Aviso de cuentas abiertas: NO bloquea el cierre.
        OpenAccountsWarning = openAccountsWarning;
        // A preview without an expected cash figure is treated as zero expected, so the difference
        // then equals the whole counted amount.
        ExpectedCents = preview.ExpectedCashCents ?? 0L;
        Counted = NumericEntry.ForMoney();
        Counted.Changed += (_, _) =>
        {
            // Any keypad edit, including the programmatic SetCents from CountedIsExpected or a
            // cash count, marks the amount as entered and enables Confirm.
            _touched = true;
            // Editar a mano el efectivo deja de corresponder a un recuento de denominaciones.
            if (CashCount is not null && CashCount.TotalCents != Counted.Cents)
            {
                CashCount = null;
            }
            Recalculate();
        };
        Summary = CashViewModel.ZRows(preview).ToList();
        Recalculate();
    }

    public override string Title => "Cerrar caja (Z)";

    /// <summary>Diálogo de cierre ancho.</summary>
    public override double PanelWidth => 900;

    public long ExpectedCents { get; }

    public string ExpectedText => ElbeVio.Pos.Core.Money.FromCents(ExpectedCents).ToDisplayString();

    public NumericEntry Counted { get; }

    public IReadOnlyList<SummaryRow> Summary { get; }

    [ObservableProperty] private string _differenceText = string.Empty;
    [ObservableProperty] private bool _isBalanced;
    [ObservableProperty] private bool _hasCounted;

    private void Recalculate()
    {
        HasCounted = _touched;
        // Positive means surplus, negative means shortage; e.g. expected 15000 and counted 14850
        // gives -150 cents.
        var diff = Counted.Cents - ExpectedCents;
        IsBalanced = diff == 0;
        DifferenceText = HasCounted ? CashViewModel.DifferenceText(diff) : "Teclea el efectivo contado";
        // Confirm's availability depends on HasCounted, so the command must be re-queried after
        // every recalculation.
        ConfirmCommand.NotifyCanExecuteChanged();
    }

    [RelayCommand]
    private void CountedIsExpected()
    {
        Counted.SetCents(ExpectedCents);
    }

    // ------ Contar billetes y monedas ------
    public bool CanCountCash => _countCash is not null;

    /// <summary>Recuento de billetes y monedas confirmado; al reabrir se pasa como punto de partida.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CountText))]
    private ElbeVio.Pos.Core.Cash.CashCount? _cashCount;

    /// <summary>Recuento vigente: solo si no está vacío, su total coincide con el
    /// contado y ya se ha tecleado algo.</summary>
    public ElbeVio.Pos.Core.Cash.CashCount? ConfirmedCount =>
        CashCount is { IsEmpty: false } c && c.TotalCents == Counted.Cents && HasCounted ? CashCount : null;

    public string? CountText
    {
        get
        {
            if (CashCount is not { IsEmpty: false } c)
            {
                return null;
            }
            var pieces = c.Lines.Sum(l => l.Count);
            return $"Contado: {pieces} billetes y monedas";
        }
    }

    [RelayCommand]
    private async Task CountCashAsync()
    {
        if (_countCash is null)
        {
            return;
        }
        // Only a count that still matches the current amount is offered as the starting point;
        // otherwise the counter opens with null.
        var result = await _countCash(ConfirmedCount);
        // A null result means the count was cancelled, leaving the amount and any previous count
        // untouched.
        if (result is null)
        {
            return;
        }
        CashCount = result;
        // SetCents fires Changed, which keeps CashCount because the totals now match; _touched and
        // Recalculate are repeated here in case no change event is raised for an unchanged amount.
        Counted.SetCents(result.TotalCents);
        _touched = true;
        Recalculate();
    }

    /// <summary>Notas de la sesión (qué pasó en turno); opcional.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasNotes))]
    [NotifyPropertyChangedFor(nameof(NotesButtonText))]
    private string? _notes;

    /// <summary>Cuentas abiertas sin liquidar: informa, no bloquea.
    /// Null cuando no queda nada abierto.</summary>
    public string? OpenAccountsWarning { get; }

    public bool HasOpenAccountsWarning => OpenAccountsWarning is not null;

    public bool HasNotes => !string.IsNullOrWhiteSpace(Notes);
    public bool CanEditNotes => _editNotes is not null;
    public string NotesButtonText => HasNotes ? "Editar notas" : "Añadir notas";

    [RelayCommand]
    private async Task EditNotesAsync()
    {
        if (_editNotes is null)
        {
            return;
        }
        var result = await _editNotes(Notes);
        // Null means the editor was cancelled; blank text clears the notes to null and anything
        // else is stored trimmed.
        if (result is not null)
        {
            Notes = string.IsNullOrWhiteSpace(result) ? null : result.Trim();
        }
    }

    /// <summary>
    /// Confirming requires the cashier to have entered or counted an amount at least once, even if
    /// it is zero.
    /// </summary>
    private bool CanConfirm() => HasCounted;

    [RelayCommand(CanExecute = nameof(CanConfirm))]
    private void Confirm() => Close(Counted.Cents);
}
