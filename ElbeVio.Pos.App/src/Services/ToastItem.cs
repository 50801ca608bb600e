using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ElbeVio.Pos.App.Services;

/// <summary>Un aviso breve en pantalla. El usuario puede cerrarlo.</summary>
public sealed partial class ToastItem(string message, ToastKind kind, Action<ToastItem> dismiss) : ObservableObject
{
    /// <summary>
    /// The owner removes the toast. The item only tells it which one.
    /// </summary>
    private readonly Action<ToastItem> _dismiss = dismiss;

    public string Message { get; } = message;

    public ToastKind Kind { get; } = kind;

    /// <summary>
    /// These flags let the view pick the style without comparing the kind.
    /// </summary>
    public bool IsError => Kind == ToastKind.Error;

    public bool IsWarning => Kind == ToastKind.Warning;

    /// <summary>Un aviso de éxito.</summary>
    public bool IsSuccess => Kind == ToastKind.Success;

    /// <summary>
    /// Runs the owner's removal callback with this item.
    /// </summary>
    [RelayCommand]
    private void Dismiss() => _dismiss(this);
}

/// <summary>Tipo de aviso: decide el color y cuánto dura.</summary>
public enum ToastKind
{
    Info,
    Success,
    Warning,
    Error,
}
