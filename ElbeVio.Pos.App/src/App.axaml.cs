using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using ElbeVio.Pos.App.Navigation;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.App.ViewModels;
using ElbeVio.Pos.App.Views;
using Microsoft.Extensions.DependencyInjection;

namespace ElbeVio.Pos.App;

public partial class App : Application
{
    /// <summary>El contenedor del programa; Program lo fija antes de arrancar Avalonia.</summary>
    public static IServiceProvider? Services { get; set; }

    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop && Services is { } services)
        {
            services.GetRequiredService<GlobalExceptionHandler>().Install();
            services.GetRequiredService<DisplaySettings>().ApplyTheme();
            // La primera pantalla va antes que la ventana: su view model toma la página actual al crearse.
            services.GetRequiredService<INavigationService>().NavigateTo<StartupViewModel>();
            desktop.MainWindow = services.GetRequiredService<MainWindow>();
            // Lo último del cierre: que la copia del ticket en curso quede escrita.
            desktop.Exit += (_, _) => services.GetRequiredService<CartBackupService>().FlushAsync().GetAwaiter().GetResult();
        }

        base.OnFrameworkInitializationCompleted();
    }
}
