using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace ElbeVio.Pos.App.Services.Updates;

/// <summary>
/// Una línea de log al arrancar: qué versión corre, si está instalada y dónde están los datos.
/// </summary>
public static partial class StartupLog
{
    /// <param name="services">El contenedor de la composición.</param>
    public static void Write(IServiceProvider services)
    {
        ArgumentNullException.ThrowIfNull(services);

        var logger = services.GetService<ILoggerFactory>()?.CreateLogger("ElbeVio.Pos");
        var options = services.GetService<PosAppOptions>();
        // Logging at startup is best-effort: if the logger or the options are missing, nothing is
        // written and nothing fails.
        if (logger is null || options is null)
            return;

        // Solo se consulta si existe la base de datos, para decirlo en esta línea.
        var dataDirectory = options.DataDirectory ?? string.Empty;
        var dbExists = System.IO.File.Exists(System.IO.Path.Combine(dataDirectory, "pos.db"));

        var updates = services.GetService<AppUpdateService>();
        // IsAvailable is false both when updates are disabled and when this is not an installed
        // copy, so the log calls both of them portable/desarrollo.
        LogStarted(logger, AppVersionInfo.Informational,
            updates?.IsAvailable == true ? "instalada" : "portable/desarrollo",
            dataDirectory, dbExists ? "datos existentes (se usan tal cual)" : "sin datos (equipo nuevo)");
    }

    [LoggerMessage(Level = LogLevel.Information,
        Message = "ElbeVio POS {Version} ({Install}) · datos en {DataDirectory}: {DataState}")]
    private static partial void LogStarted(ILogger logger, string version, string install,
        string dataDirectory, string dataState);
}
