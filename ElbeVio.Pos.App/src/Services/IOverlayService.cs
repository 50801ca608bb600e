using ElbeVio.Pos.App.ViewModels;

namespace ElbeVio.Pos.App.Services;

/// <summary>Diálogos, avisos y toasts sobre la ventana principal (la implementación es <see cref="OverlayHost"/>).</summary>
public interface IOverlayService
{
    Task<TResult> ShowAsync<TResult>(DialogViewModel<TResult> dialog);

    Task<bool> ConfirmAsync(
        string title,
        string message,
        string confirmText = "Aceptar",
        bool danger = false,
        string cancelText = "Cancelar");

    Task AlertAsync(string title, string message);

    void Toast(string message, ToastKind kind = ToastKind.Info);

    /// <summary>Muestra <paramref name="text"/> como trabajo en curso mientras dura <paramref name="work"/>.</summary>
    Task<T> RunWithProgressAsync<T>(string text, Func<Task<T>> work);
}
