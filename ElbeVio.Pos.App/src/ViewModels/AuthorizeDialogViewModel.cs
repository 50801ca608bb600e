/*
 * Runs a PIN authorization dialog. Each confirm first checks a shared lockout, then tests the
 * typed PIN against every candidate's hash on a background task and closes with the first matching
 * user. Failures and successes are reported to the PinLockout under one fixed key, and the keypad
 * entry's change and submit events clear errors and trigger confirmation.
 */
using System.Threading.Tasks;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Security;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>
/// Autorizar con PIN: el PIN escrito se compara con los candidatos y se devuelve el primero
/// que coincida; tras varios fallos seguidos se bloquea durante un rato.
/// </summary>
public sealed partial class AuthorizeDialogViewModel : DialogViewModel<CatalogUser>, IKeypadHost
{
    /// <summary>
    /// Every instance records attempts under this same key, so failures add up across dialog
    /// openings that share one PinLockout.
    /// </summary>
    public const string LockoutKey = "authorize-supervisor";

    private readonly IReadOnlyList<CatalogUser> _candidates;
    private readonly PinLockout _lockout;
    private readonly string _wrongPinText;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ConfirmCommand))]
    public partial bool IsBusy { get; private set; }

    [ObservableProperty]
    public partial string? Error { get; private set; }

    public AuthorizeDialogViewModel(
        string title,
        string message,
        IReadOnlyList<CatalogUser> candidates,
        PinLockout lockout,
        string? wrongPinText = null)
    {
        _wrongPinText = wrongPinText ?? "Ese PIN no es de un cajero ni de un encargado de este equipo.";
        Title = title;
        Message = message;
        _candidates = candidates;
        _lockout = lockout;
        Pin = NumericEntry.ForDigits(6, true);
        // The digits decide CanConfirm, so each edit re-queries the command and drops the previous
        // error.
        Pin.Changed += (_, _) =>
        {
            Error = null;
            ConfirmCommand.NotifyCanExecuteChanged();
        };
        Pin.Submitted += (_, _) =>
        {
            // Submitting from the keypad passes the same guard as the button, so it does nothing
            // while busy or with a badly formed PIN.
            if (ConfirmCommand.CanExecute(null))
            {
                _ = ConfirmCommand.ExecuteAsync(null);
            }
        };
    }

    public NumericEntry KeypadEntry => Pin;

    public override string Title { get; }

    public override double PanelWidth => 460;

    public string Message { get; }

    public NumericEntry Pin { get; }

    public bool HasCandidates => _candidates.Count > 0;

    private bool CanConfirm() => !IsBusy && PinVerifier.IsValidPinFormat(Pin.Digits);

    [RelayCommand(CanExecute = nameof(CanConfirm))]
    private async Task ConfirmAsync()
    {
        // A non-null remaining time rejects the attempt without checking the PIN; rounding up
        // shows 12.3 s left as 13 s.
        var locked = _lockout.LockedFor(LockoutKey);
        if (locked is not null)
        {
            Error = $"Demasiados intentos. Espera {Math.Ceiling(locked.Value.TotalSeconds):0} s.";
            Pin.Clear();
            return;
        }

        IsBusy = true;
        CatalogUser? matched;
        try
        {
            // The digits are read once, before the background task starts, while IsBusy disables
            // the command; the finally resets IsBusy even if verification throws.
            var pin = Pin.Digits;
            // Candidates are tried in list order, so if two share a PIN the earlier one wins; an
            // empty list always yields null and counts as a failure.
            matched = await Task.Run(() => _candidates.FirstOrDefault(u => PinVerifier.Verify(pin, u.PinHash)));
        }
        finally
        {
            IsBusy = false;
        }

        Pin.Clear();
        if (matched is null)
        {
            var lockedNow = _lockout.RegisterFailure(LockoutKey);
            // A return of zero is treated as the failure that just set the lock, so the full lock
            // duration is shown instead of the wrong-PIN text.
            Error = lockedNow == 0
                ? $"Demasiados intentos. Espera {PinLockout.LockDuration.TotalSeconds:0} s."
                : _wrongPinText;
            return;
        }

        _lockout.RegisterSuccess(LockoutKey);
        Close(matched);
    }
}
