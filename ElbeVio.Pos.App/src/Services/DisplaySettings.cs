using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Styling;
using ElbeVio.Pos.App.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ElbeVio.Pos.App.Services;

/// <summary>
/// Ajustes de presentación raíz: tema de color, escala de la interfaz y el ancho real de la ventana,
/// que decide la disposición (pantalla estrecha con pestañas, ancha con las dos columnas). La
/// configuración persistida la carga <see cref="PosPreferences"/>.
/// </summary>
public sealed partial class DisplaySettings : ObservableObject
{
    /// <summary>A partir de aquí cabe el plano de sala y el ticket de lado sin comprimirse; por debajo la atención va con pestañas.</summary>
    public const double WideScreenMinWidth = 1600;

    /// <summary>Tamaño mínimo del lienzo del plano de sala.</summary>
    public static readonly Size MinManualCanvas = new(900, 600);

    private Application? _app;

    public DisplaySettings(PosPreferences preferences)
    {
        ArgumentNullException.ThrowIfNull(preferences);

        Preferences = preferences;
        preferences.PropertyChanged += OnPreferenceChanged;
    }

    public PosPreferences Preferences { get; }

    /// <summary>Ancho del área cliente de la ventana.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsWideScreen))]
    public partial double WindowWidth { get; set; }

    /// <summary>La ventana es lo bastante ancha para las dos columnas.</summary>
    public bool IsWideScreen => WindowWidth >= WideScreenMinWidth;

    /// <summary>Factor de escala de toda la interfaz.</summary>
    [ObservableProperty]
    public partial double UiScale { get; set; } = 1;

    /// <summary>Tema activo resuelto: claro, oscuro o el del sistema operativo.</summary>
    [ObservableProperty]
    public partial bool IsDark { get; private set; }

    /// <summary>Se lanza cuando cambia el tema efectivo (claro u oscuro).</summary>
    public event EventHandler? ThemeChanged;

    /// <summary>Aplica la preferencia de tema a la aplicación viva y sigue los cambios del tema efectivo.</summary>
    public void ApplyTheme()
    {
        var app = Application.Current;
        if (app is null)
            return;

        // When the Application instance changes, the handler is moved from the old one to the new
        // one, so exactly one instance is followed and events are not doubled.
        if (app != _app)
        {
            if (_app is not null)
                _app.ActualThemeVariantChanged -= OnActualThemeChanged;

            _app = app;
            app.ActualThemeVariantChanged += OnActualThemeChanged;
        }

        // Setting the requested variant may not raise ActualThemeVariantChanged when the effective
        // theme stays the same, so UpdateActual is called directly to keep IsDark in step.
        app.RequestedThemeVariant = VariantFor(Preferences.Theme);
        UpdateActual();
    }

    public static ThemeVariant VariantFor(ThemeMode mode) => mode switch
    {
        ThemeMode.Dark => ThemeVariant.Dark,
        ThemeMode.System => ThemeVariant.Default,
        _ => ThemeVariant.Light // incluido el valor ausente de una prefs anterior
    };

    private void OnPreferenceChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(PosPreferences.Theme))
            ApplyTheme();
    }

    private void OnActualThemeChanged(object? sender, EventArgs e) => UpdateActual();

    private void UpdateActual()
    {
        // With no app yet this compares null with Dark and yields light.
        var dark = _app?.ActualThemeVariant == ThemeVariant.Dark;
        // Changes are also checked against the static CatalogColors flag, so ThemeChanged still
        // fires the first time even when IsDark already matches, for example a dark start when
        // both values began as false.
        var changed = dark != IsDark || CatalogColors.IsDark != dark;
        CatalogColors.IsDark = dark;
        IsDark = dark;

        if (changed)
            ThemeChanged?.Invoke(this, EventArgs.Empty);
    }
}
