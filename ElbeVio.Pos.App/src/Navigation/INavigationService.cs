using ElbeVio.Pos.App.ViewModels;

namespace ElbeVio.Pos.App.Navigation;

/// <summary>Cambia la pantalla de la ventana principal (la implementación es <see cref="NavigationService"/>).</summary>
public interface INavigationService
{
    ViewModelBase Current { get; }

    event EventHandler<ViewModelBase>? Navigated;

    TViewModel NavigateTo<TViewModel>() where TViewModel : ViewModelBase;
}

/// <summary>Una pantalla que carga sus datos al llegar a ella.</summary>
public interface INavigationAware
{
    Task OnNavigatedToAsync();
}
