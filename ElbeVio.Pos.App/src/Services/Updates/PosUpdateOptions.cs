// Configuración de las actualizaciones, leída de appsettings.json.
namespace ElbeVio.Pos.App.Services.Updates;

/// <summary>
/// The properties are read from configuration; Resolve only uses FeedUrl and Channel.
/// </summary>
public sealed class PosUpdateOptions
{
    /// <summary>
    /// Dónde están la publicación y su catálogo.
    ///
    /// Vacío = <b>la instalación decide</b> (`updates.json`, o el servidor por su cuenta).
    /// Debe ser una URL absoluta http, https o de fichero.
    /// </summary>
    public string? FeedUrl { get; set; }

    /// <summary>
    /// Canal por defecto cuando <c>updates.json</c> no indica ninguno.
    /// </summary>
    public string? Channel { get; set; }

    public bool Enabled { get; set; } = true;

    /// <summary>Espera tras arrancar antes de la primera comprobación.</summary>
    public int InitialDelaySeconds { get; set; } = 90;

    /// <summary>Intervalo entre comprobaciones, en horas.</summary>
    public double CheckIntervalHours { get; set; } = 6;

    /// <summary>Aplicar al salir una actualización ya descargada, sin tener que pulsar nada.</summary>
    public bool ApplyOnExit { get; set; } = true;
}
