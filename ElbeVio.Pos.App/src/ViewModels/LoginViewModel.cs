/*
 * Loads the catalog when the login screen is shown and builds one tile for each active user with
 * TPV access. A six-digit masked PIN entry is enabled only for the selected tile. The PIN is
 * checked off the UI thread. A match signs the user in and navigates to the sale screen. A miss is
 * counted in PinLockout, which locks that user for 30 seconds after five failures. While the lock
 * lasts, a one-shot timer refreshes the countdown text every second.
 */
using System.Collections.ObjectModel;
using System.Linq;
using ElbeVio.Pos.App.Navigation;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.Core.Security;
using ElbeVio.Pos.Sync;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ElbeVio.Pos.App.ViewModels;

public sealed partial class LoginViewModel : ViewModelBase, INavigationAware, IDisposable, IKeypadHost
{
    private readonly ICatalogService _catalog;
    private readonly PosSession _session;
    private readonly INavigationService _navigation;
    private readonly PinLockout _lockout;
    private readonly TimeProvider _clock;
    private readonly IUiDispatcher _ui;
    /// <summary>
    /// Holds the pending one-shot refresh of the lock countdown. It is replaced on every
    /// RefreshLock call and released in Dispose.
    /// </summary>
    private System.Threading.ITimer? _lockTimer;

    /// <summary>Teclado enlazado a la baldosa seleccionada; null si no hay ninguna.</summary>
    public NumericEntry? KeypadEntry => Selected is null ? null : Pin;
    
    public ObservableCollection<UserTileViewModel> Users { get; } = [];

    [ObservableProperty]
    public partial string RestaurantName { get; set; } = string.Empty;

    public LoginViewModel(ICatalogService catalog, PosSession session, INavigationService navigation, PinLockout lockout, TimeProvider clock, IUiDispatcher ui)
    {
        _catalog = catalog;
        _session = session;
        _navigation = navigation;
        _lockout = lockout;
        _clock = clock;
        _ui = ui;
        Pin = NumericEntry.ForDigits(6, masked: true);
        // Every edit clears the error and re-evaluates CanSubmit, because whether the command can
        // run depends on the digits typed.
        Pin.Changed += (_, _) =>
        {
            Error = null;
            SubmitCommand.NotifyCanExecuteChanged();
            // Se autoenvía al teclear el sexto dígito.
            if (Pin.Length == 6 && SubmitCommand.CanExecute(null))
            {
                SubmitCommand.Execute(null);
            }
        };
        // Explicit submits pass through the same CanExecute check, so they are ignored while no
        // user is selected, a check is running or the user is locked.
        Pin.Submitted += (_, _) => { if (SubmitCommand.CanExecute(null)) SubmitCommand.Execute(null); };
    }

    /// <summary>Keypad virtual de 6 dígitos para el PIN.</summary>
    public NumericEntry Pin { get; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSelection), nameof(PinTitle), nameof(IsKeypadEnabled))]
    [NotifyCanExecuteChangedFor(nameof(SubmitCommand))]
    public partial UserTileViewModel? Selected { get; set; }

    public bool HasSelection => Selected is not null;

    /// <summary>El teclado del PIN responde con un usuario elegido y sin bloqueo por intentos.</summary>
    public bool IsKeypadEnabled => HasSelection && !IsLocked;

    public string PinTitle => Selected is not null ? $"PIN de {Selected.Name}" : "Elige tu usuario";

    [ObservableProperty]
    public partial string? Error { get; set; }

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SubmitCommand))]
    public partial bool IsBusy { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsKeypadEnabled))]
    [NotifyCanExecuteChangedFor(nameof(SubmitCommand))]
    public partial bool IsLocked { get; set; }

    [ObservableProperty]
    public partial string? LockText { get; set; }

    [ObservableProperty]
    public partial bool IsLoading { get; set; }

    /// <summary>Problema al descargar la carta (sin ella no se puede cobrar); null si todo va bien.</summary>
    [ObservableProperty]
    public partial string? CatalogProblem { get; set; }

    public async Task OnNavigatedToAsync()
    {
        IsLoading = true;
        CatalogProblem = null;
        try
        {
            // A null result means nothing is cached locally yet.
            var catalog = await _catalog.GetLocalAsync();
            if (catalog is null)
            {
                // Primera vez: no hay nada cacheado, hay que esperar al servidor.
                try { await _catalog.RefreshAsync(); }
                catch (PosApiException) { /* sin conexión: se avisa abajo */ }
                catalog = await _catalog.GetLocalAsync();
            }

            if (catalog is null)
            {
                CatalogProblem = "Todavía no se ha descargado la carta ni los usuarios. " +
                                 "Conecta el equipo a Internet y pulsa «Reintentar».";
                return;
            }

            RestaurantName = catalog.Restaurant.Name;
            // Clearing first keeps a reload from duplicating tiles.
            Users.Clear();
            foreach (var user in catalog.Users.Where(u => u.IsActive && u.CanUseTpv).OrderBy(u => u.Name, StringComparer.CurrentCulture))
            {
                // Each tile calls back into SelectUser, so a tap on it runs the same path as a
                // selection made in code.
                Users.Add(new UserTileViewModel(user, SelectUser));
            }

            if (Users.Count == 0)
            {
                CatalogProblem = "No hay usuarios con acceso al TPV. Créalos en el panel (Equipo › Usuarios del TPV).";
                return;
            }

            // Si hay un único usuario, dejarlo ya escogido para teclear solo el PIN.
            if (Users.Count == 1)
            {
                // With exactly one user, for example a single waiter, the keypad is ready without
                // a tap.
                SelectUser(Users[0]);
            }
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Runs the full load again; this is the action behind the «Reintentar» message.
    /// </summary>
    [RelayCommand]
    private Task ReloadAsync() => OnNavigatedToAsync();

    public void SelectUser(UserTileViewModel tile)
    {
        ArgumentNullException.ThrowIfNull(tile);
        foreach (var other in Users)
        {
            // Compares by reference, so only the passed tile is highlighted even if two tiles hold
            // equal data.
            other.IsSelected = ReferenceEquals(other, tile);
        }

        Selected = tile;
        // Clearing the PIN raises Changed, which also refreshes the command state.
        Pin.Clear();
        Error = null;
        // Shows the lock state of the newly chosen user, if that user is locked.
        RefreshLock();
    }

    private bool CanSubmit() => Selected is not null && !IsBusy && !IsLocked && PinVerifier.IsValidPinFormat(Pin.Digits);

    [RelayCommand(CanExecute = nameof(CanSubmit))]
    private async Task SubmitAsync()
    {
        // Non-null because CanSubmit requires a selection. The tile and digits are captured before
        // the await, so a change of selection does not alter this check.
        var tile = Selected!;
        var pin = Pin.Digits;
        IsBusy = true;
        try
        {
            // La verificación se hace fuera del hilo de la UI.
            var match = await Task.Run(() => PinVerifier.Verify(pin, tile.User.PinHash));
            if (match)
            {
                // Resets the user's failure count.
                _lockout.RegisterSuccess(tile.User.Id);
                _session.SignIn(PosUser.From(tile.User));
                Pin.Clear();
                _navigation.NavigateTo<SaleViewModel>();
                return;
            }

            // For example, the fourth consecutive miss returns 1 and shows the singular message.
            // The fifth starts a 30-second lock and returns 0, so the error is cleared and the
            // lock text takes over.
            var remaining = _lockout.RegisterFailure(tile.User.Id);
            Pin.Clear();
            Error = remaining switch
            {
                0 => null, // recién bloqueado: el aviso de bloqueo lo dice
                1 => "PIN incorrecto. Te queda 1 intento.",
                _ => $"PIN incorrecto. Te quedan {remaining} intentos."
            };
            RefreshLock();
        }
        finally
        {
            // Re-enables the command, because IsBusy notifies SubmitCommand.
            IsBusy = false;
        }
    }

    /// <summary>Actualiza el estado de bloqueo y deja programado el siguiente refresco del contador.</summary>
    private void RefreshLock()
    {
        // Disposing first keeps at most one refresh pending.
        _lockTimer?.Dispose();
        _lockTimer = null;
        // LockedFor also resets an expired lock, so the user starts again with five attempts.
        var remaining = Selected is null ? null : _lockout.LockedFor(Selected.User.Id);
        IsLocked = remaining is not null;
        if (remaining is { } left)
        {
            // Rounds up so that 29.2 s reads "30 s" and the text never shows 0 while the user is
            // still locked.
            LockText = $"Demasiados intentos. Espera {Math.Ceiling(left.TotalSeconds):0} s o elige otro usuario.";
            // The timer fires once, after one second. Post moves the callback to the UI thread,
            // where RefreshLock schedules the next tick. The loop stops when LockedFor returns
            // null.
            _lockTimer = _clock.CreateTimer(_ => _ui.Post(RefreshLock), null,
                TimeSpan.FromSeconds(1), Timeout.InfiniteTimeSpan);
        }
        else
        {
            LockText = null;
        }
    }

    public void Dispose() => _lockTimer?.Dispose();
}
