using ElbeVio.Pos.App.Services.Updates;

namespace ElbeVio.Pos.App.Services;

/// <summary>Ajustes del programa, leídos de la sección «Pos» de la configuración (appsettings.json, entorno, línea de órdenes).</summary>
public sealed class PosAppOptions
{
    /// <summary>Directorio de datos; vacío = el de la plataforma (Program lo resuelve al arrancar).</summary>
    public string? DataDirectory { get; set; }

    /// <summary>Clave maestra de desarrollo para la base de datos cifrada.</summary>
    public string? DevMasterKeyPath { get; set; }

    /// <summary>Dirección del servidor cuando no hay una guardada por el emparejamiento.</summary>
    public string? ServerBaseUrl { get; set; }

    public PosUpdateOptions Updates { get; set; } = new();
}
