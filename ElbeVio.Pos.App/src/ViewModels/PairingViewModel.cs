using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ElbeVio.Pos.App.Navigation;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Permissions;
using ElbeVio.Pos.Core.Security;
using ElbeVio.Pos.Sync;
namespace ElbeVio.Pos.App.ViewModels;

/// <summary>
/// Emparejamiento del terminal (CU-51): el encargado introduce el código de 6 cifras
/// generado por el panel y el terminal pasa a estar operativo. «Avanzado» permite apuntar
/// a otro servidor (instalación auto-alojada).
/// </summary>
public sealed partial class PairingViewModel : ViewModelBase, IKeypadHost
{
    private readonly IPairingService _pairing;
    private readonly INavigationService _navigation;
    private readonly IOverlayService _overlay;
    private readonly ServerAddress _server;
    private readonly ICatalogService _catalog;
    private readonly PinLockout _lockout;

    /// <summary>
    /// Código rechazado por sincronización pendiente, para reintentarlo al forzar.
    /// </summary>
    private string? _blockedCode;

    public PairingViewModel(
        IPairingService pairing,
        INavigationService navigation,
        IOverlayService overlay,
        ServerAddress server,
        ICatalogService catalog,
        PinLockout lockout)
    {
        _pairing = pairing;
        _navigation = navigation;
        _overlay = overlay;
        _server = server;
        _catalog = catalog;
        _lockout = lockout;
        Code = NumericEntry.ForDigits(maxLength: 6, masked: false);
        Code.Changed += (_, _) =>
        {
            Error = null;
            PairCommand.NotifyCanExecuteChanged();
            OnPropertyChanged(nameof(CodeSlots));
            // Pairing starts by itself once the sixth digit is typed, but only if no pairing is
            // already running; CanExecute also blocks a second start while IsBusy.
            if (Code.Length == 6 && PairCommand.CanExecute(null))
                PairCommand.Execute(null);
        };
        Code.Submitted += (_, _) =>
        {
            if (PairCommand.CanExecute(null))
                PairCommand.Execute(null);
        };

        ManagerPin = NumericEntry.ForDigits(maxLength: 6, masked: true);
        ManagerPin.Changed += (_, _) =>
        {
            ForceError = null;
            ConfirmForceCommand.NotifyCanExecuteChanged();
        };
        ManagerPin.Submitted += (_, _) =>
        {
            if (ConfirmForceCommand.CanExecute(null))
                ConfirmForceCommand.Execute(null);
        };

        ServerUrlText = server.Current.ToString().TrimEnd('/');
    }

    /// <summary>
    /// Código entregado por el panel (6 cifras) con su propio pad numérico.
    /// </summary>
    public NumericEntry Code { get; }

    /// <summary>
    /// PIN de un encargado del mismo restaurante para autorizar el reemplazo del equipo
    /// anterior antes de sincronizar (CU-51, RN §4).
    /// </summary>
    public NumericEntry ManagerPin { get; }

    /// <summary>
    /// The shared keypad types into the manager PIN while forcing and into the pairing code
    /// otherwise.
    /// </summary>
    public NumericEntry? ActiveEntry => IsForcing ? ManagerPin : Code;

    public NumericEntry KeypadEntry => ActiveEntry!;

    /// <summary>
    /// Seis casillas del código de emparejamiento.
    /// </summary>
    public IReadOnlyList<string> CodeSlots => Enumerable.Range(0, 6)
        .Select(i => i < Code.Digits.Length ? Code.Digits[i].ToString() : string.Empty)
        .ToList();

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(PairCommand), nameof(ConfirmForceCommand))]
    private bool isBusy;

    [ObservableProperty]
    private string? error;

    [ObservableProperty]
    private string? notice;

    [ObservableProperty]
    private bool showAdvanced;

    [ObservableProperty]
    private string serverUrlText = "";

    [ObservableProperty]
    private string? serverUrlError;

    /// <summary>
    /// Texto breve del servidor en uso (host), para mostrarlo siempre a la izquierda.
    /// </summary>
    public string ServerLabel => "Servidor: " + _server.Current.Host;

    [ObservableProperty]
    public partial bool CanForce { get; private set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ActiveEntry))]
    [NotifyPropertyChangedFor(nameof(KeypadEntry))]
    public partial bool IsForcing { get; private set; }

    [ObservableProperty]
    private string? forceError;

    /// <summary>
    /// Bloqueo temporal de intentos de PIN de encargado por terminal (anti fuerza bruta).
    /// </summary>
    internal const string ForceLockoutKey = "pairing-force";

    private bool CanPair() => !IsBusy && Code.Length == 6;

    [RelayCommand(CanExecute = nameof(CanPair))]
    private async Task PairAsync()
    {
        var code = Code.Digits;
        await RunPairingAsync(code, new PairingOptions());
    }

    [RelayCommand]
    private void StartForce()
    {
        // Forcing needs both a blocked code and at least one eligible manager, as set by the last
        // pairing attempt.
        if (!CanForce || _blockedCode is null)
            return;
        ManagerPin.Clear();
        ForceError = null;
        IsForcing = true;
    }

    [RelayCommand]
    private void CancelForce()
    {
        IsForcing = false;
        ManagerPin.Clear();
        ForceError = null;
    }

    private bool CanConfirmForce() =>
        !IsBusy && IsForcing && PinVerifier.IsValidPinFormat(ManagerPin.Digits);

    [RelayCommand(CanExecute = nameof(CanConfirmForce))]
    private async Task ConfirmForceAsync()
    {
        // The blocked code can be reset while the dialog is open (another pairing attempt clears
        // it), so a missing code just closes the force dialog.
        var code = _blockedCode;
        if (code is null)
        {
            CancelForce();
            return;
        }

        // The lockout is checked before any hash is verified, so a locked terminal does no
        // verification work and the typed PIN is discarded.
        if (_lockout.LockedFor(ForceLockoutKey) is { } retry)
        {
            ForceError = $"Demasiados PIN incorrectos. Espera {Math.Ceiling(retry.TotalSeconds)} s.";
            ManagerPin.Clear();
            return;
        }

        IsBusy = true;
        CatalogUser? manager;
        try
        {
            var pin = ManagerPin.Digits;
            var managers = await ManagersAsync();
            // The PIN is checked against every manager hash off the UI thread, since hash
            // verification can be slow; the first match authorizes the forced pairing.
            manager = await Task.Run(() => managers.FirstOrDefault(u => PinVerifier.Verify(pin, u.PinHash)));
        }
        finally
        {
            IsBusy = false;
        }

        // The PIN is cleared after every attempt, whether it matched or not, so it never stays in
        // the entry.
        ManagerPin.Clear();
        if (manager is null)
        {
            // A failure counts against the same terminal-wide key whatever PIN was typed; when no
            // attempts are left, the message reports the lockout instead of the wrong PIN.
            var left = _lockout.RegisterFailure(ForceLockoutKey);
            ForceError = left == 0
                ? "PIN incorrecto. Bloqueado 30 s."
                : "Ese PIN no es de un encargado de este equipo.";
            return;
        }

        // Success resets the failure count before pairing runs, even if the forced pairing then
        // fails.
        _lockout.RegisterSuccess(ForceLockoutKey);
        IsForcing = false;
        await RunPairingAsync(code, new PairingOptions
        {
            AllowPendingSync = true,
            AuthorizedBy = manager.Name
        });
    }

    private async Task RunPairingAsync(string code, PairingOptions options)
    {
        IsBusy = true;
        Error = null;
        try
        {
            var result = await _pairing.PairAsync(code, options);
            // A successful pairing clears any earlier block so that a later session cannot force a
            // stale code.
            _blockedCode = null;
            CanForce = false;
            _overlay.Toast(
                $"Equipo emparejado: {result.Terminal.Name} · {result.Restaurant.Name}",
                ToastKind.Success);
            _navigation.NavigateTo<LoginViewModel>();
        }
        catch (PosApiException ex) when (ex.Code == "PENDING_SYNC_BEFORE_REPAIR")
        {
            // Keep the rejected code so a manager can force the same code later; the typed code is
            // cleared, so this field is the only copy left.
            _blockedCode = code;
            Code.Clear();
            Error = ex.Message;
            var managers = await ManagersAsync();
            // Forcing is offered only when the local catalog holds at least one active manager
            // with TPV access; with no catalog, the list is empty and forcing stays off.
            CanForce = managers.Count > 0;
        }
        catch (PosApiException ex)
        {
            // Any other API error ends the chance to force: the pending-sync block no longer
            // applies to this code.
            _blockedCode = null;
            CanForce = false;
            Code.Clear();
            Error = DescribePairingError(ex, _server.Current);
        }
        catch (PosException ex)
        {
            _blockedCode = null;
            CanForce = false;
            Code.Clear();
            Error = ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task<IReadOnlyList<CatalogUser>> ManagersAsync()
    {
        var catalog = await _catalog.GetLocalAsync();
        return catalog?.Users
                   .Where(u => u.IsActive && u.CanUseTpv && PosUser.From(u).Can(TpvAction.ManageTpvUsers))
                   .ToList()
               ?? [];
    }

    [RelayCommand]
    private void ToggleAdvanced()
    {
        ShowAdvanced = !ShowAdvanced;
        ServerUrlError = null;
    }

    [RelayCommand]
    private void SaveServer()
    {
        // No se puede imponer el esquema https ni resolver el host a IP aquí: un terminal
        // recién instalado no tiene red ni DNS todavía y falla justo en el primer
        // emparejamiento.
        if (!ServerAddressStore.TryParse(ServerUrlText, out var address))
        {
            ServerUrlError = "Dirección no válida. Ejemplos: https://tpv.example o 192.168.1.10:3000";
            return;
        }

        try
        {
            // The address is applied only once Change returns; on an IOException the in-memory
            // address stays as it was.
            _server.Change(address);
        }
        catch (IOException ex)
        {
            // No aplicar la dirección si no se ha podido guardar: tiene que seguir en vigor
            // tras reiniciar, igual que el resto de la configuración local.
            ServerUrlError = "No se pudo guardar: " + ex.Message;
            return;
        }

        // The text is normalised to the parsed form without a trailing slash, matching how it is
        // shown at start-up.
        ServerUrlText = address.ToString().TrimEnd('/');
        ServerUrlError = null;
        ShowAdvanced = false;
        // ServerLabel is computed, so its change has to be raised by hand for the view to show the
        // new host.
        OnPropertyChanged(nameof(ServerLabel));
        _overlay.Toast("Servidor guardado: " + address.Host + ". Ya se usa para conectar.",
            ToastKind.Success);
    }

    /// <summary>
    /// Mensaje claro y accionable para el cajero según el código de error del sync
    /// o caída de red. Pura para poder testearla.
    /// </summary>
    public static string DescribePairingError(PosApiException ex, Uri server)
    {
        ArgumentNullException.ThrowIfNull(ex);
        ArgumentNullException.ThrowIfNull(server);

        // Known codes map to fixed Spanish messages; for an unknown code the server message is
        // shown, or the code itself when the message is blank.
        return ex.Code switch
        {
            "PAIRING_CODE_INVALID" =>
                "Código incorrecto o caducado. Genera uno nuevo en el panel (Terminales) y vuelve a intentarlo.",
            "RATE_LIMITED" =>
                "Demasiados intentos seguidos. Espera un minuto y vuelve a probar.",
            "TERMINAL_INACTIVE" =>
                "Ese terminal está desactivado en el panel.",
            "RESTAURANT_INACTIVE" =>
                "El restaurante está desactivado. Contacta con soporte.",
            "NETWORK_ERROR" or "TIMEOUT" =>
                $"No hay conexión con el servidor ({server.Host}). Revisa Internet o la dirección en «Opciones avanzadas».",
            _ => string.IsNullOrWhiteSpace(ex.Message)
                ? $"No se pudo emparejar ({ex.Code})."
                : ex.Message
        };
    }
}
