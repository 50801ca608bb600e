using System.Collections.ObjectModel;
using System.Linq;
using ElbeVio.Pos.App.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ElbeVio.Pos.App.Services;

/// <summary>
/// Pila unica de overlays. Overlay generico tipado (MVVM), sin logica de dominio.
/// </summary>
public sealed partial class OverlayHost : ObservableObject, IOverlayService
{
    private readonly TimeProvider _clock;
    private readonly IUiDispatcher _ui;
    private readonly List<DialogViewModel> _stack = [];

    /// <summary>Duracion de los toasts (configurable); los de error duran el doble.</summary>
    public TimeSpan ToastDuration { get; set; } = TimeSpan.FromSeconds(5);

    /// <summary>Toasts activos (apilados); la vista los renderiza.</summary>
    public ObservableCollection<ToastItem> Toasts { get; } = [];

    public OverlayHost(TimeProvider clock, IUiDispatcher ui)
    {
        _clock = clock;
        _ui = ui;
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasOverlay), nameof(HasPanel), nameof(Panel))]
    public partial DialogViewModel? Current { get; private set; }

    public bool HasOverlay => Current is not null;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasFullScreen))]
    public partial DialogViewModel? FullScreen { get; private set; }

    public bool HasFullScreen => FullScreen is not null;

    /// <summary>El overlay NO a pantalla completa, si hay alguno; el shell lo ancla en zona inferior.</summary>
    public DialogViewModel? Panel => Current is { IsFullScreen: false } dialog ? dialog : null;

    public bool HasPanel => Panel is not null;

    public async Task<TResult> ShowAsync<TResult>(DialogViewModel<TResult> dialog)
    {
        ArgumentNullException.ThrowIfNull(dialog);
        // Every shown dialog goes on the stack, so dialogs nest: a dialog opened from inside
        // another one hides it until it completes.
        _stack.Add(dialog);
        Current = dialog; // el que se muestra: la capa nueva, sea cual sea su modo
        // The full-screen layer is looked up separately, because a docked panel can sit on top of
        // a full-screen dialog and both stay painted.
        FullScreen = _stack.LastOrDefault(d => d.IsFullScreen); // lo que se pinta a pantalla completa
        // El diálogo se avisa en cuanto es visible, para que pueda arrancar el trabajo que necesita mostrar.
        (dialog as INavigationAwareDialog)?.OnShownAsync();
        try
        {
            // ConfigureAwait(true): el finally vuelve al contexto de UI porque toca propiedades enlazadas.
            return await dialog.Completion.ConfigureAwait(true);
        }
        finally
        {
            // Removal is by reference, so a dialog that completes while others sit above it leaves
            // the stack without closing them.
            _stack.Remove(dialog);
            Current = _stack.Count > 0 ? _stack[^1] : null; // vuelve al de debajo
            FullScreen = _stack.LastOrDefault(d => d.IsFullScreen);
        }
    }

    public async Task<bool> ConfirmAsync(
        string title,
        string message,
        string confirmText = "Aceptar",
        bool danger = false,
        string cancelText = "Cancelar")
        => await ShowAsync(new ConfirmDialogViewModel(title, message, confirmText, cancelText, danger)).ConfigureAwait(true);

    public Task AlertAsync(string title, string message)
        => ShowAsync(new ConfirmDialogViewModel(title, message, "Entendido", null, false));

    public void Toast(string message, ToastKind kind = ToastKind.Info)
    {
        // The callback lets the toast remove itself early; removing an item that is already gone
        // does nothing.
        var item = new ToastItem(message, kind, t => Toasts.Remove(t));
        Toasts.Add(item);
        // With four toasts present the oldest is dropped first, so the newest three remain.
        while (Toasts.Count > 3)
        {
            Toasts.RemoveAt(0); // maximo tres visibles
        }

        // The timer captures itself so it can dispose itself once it fires; the null check covers
        // a callback running before the assignment.
        ITimer? timer = null;
        timer = _clock.CreateTimer(
            _ =>
            {
                // The timer fires off the UI thread, so the removal is posted to the dispatcher,
                // which owns the bound collection.
                _ui.Post(() => Toasts.Remove(item));
                timer?.Dispose();
            },
            state: null,
            dueTime: kind == ToastKind.Error ? ToastDuration * 2 : ToastDuration, // el error dura el doble
            period: Timeout.InfiniteTimeSpan);
    }

    /// <summary>Texto del trabajo en curso (el shell lo pinta como capa de progreso); null si no hay ninguno.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasProgress))]
    public partial string? ProgressText { get; private set; }

    public bool HasProgress => ProgressText is not null;

    public async Task<T> RunWithProgressAsync<T>(string text, Func<Task<T>> work)
    {
        ArgumentNullException.ThrowIfNull(work);
        // A nested call shows its own text and gives the outer one back when it ends.
        var previous = ProgressText;
        ProgressText = text;
        try
        {
            return await work().ConfigureAwait(true);
        }
        finally
        {
            ProgressText = previous;
        }
    }

    public void CancelTop()
    {
        DialogViewModel? cambio = Current;
        // A dialog that cannot be cancelled ignores the request, so the back key never forces such
        // a dialog closed.
        if (cambio is not null && cambio.CanCancel)
        {
            cambio.CancelCommand.Execute(null);
        }
    }
}
