using Microsoft.Extensions.DependencyInjection;

using ElbeVio.Pos.App.ViewModels;

namespace ElbeVio.Pos.App.Navigation;

/// <summary>
/// Conmutador de ViewModels de la ventana principal. Sólo cambia el contenido; la ventana en sí
/// no se reabre -> se evita el parpadeo y se conserva sesión/puesto entre pantallas.
/// </summary>
public sealed class NavigationService(IServiceProvider services) : INavigationService
{
    private readonly IServiceProvider _services = services;

    /// <summary>
    /// Current stays null until the first NavigateTo call.
    /// </summary>
    public ViewModelBase Current { get; private set; } = null!;

    public event EventHandler<ViewModelBase>? Navigated;

    public TViewModel NavigateTo<TViewModel>() where TViewModel : ViewModelBase
    {
        // Whether a new instance comes back on each call depends on how the view model is
        // registered.
        var vm = _services.GetRequiredService<TViewModel>();
        Current = vm;
        // Subscribers are notified before OnNavigatedToAsync starts, so they see the view model
        // before its data has loaded.
        Navigated?.Invoke(this, vm);

        if (vm is INavigationAware aware)
            _ = aware.OnNavigatedToAsync(); // fire-and-forget: cargas iniciales sin bloquear la UI

        return vm;
    }
}
