using System;
using System.ComponentModel.Design;
using System.Data.Common;
using System.Net.Http;
using System.Text.Json;
using ElbeVio.Pos.App.ViewModels;
using ElbeVio.Pos.Data.Storage;
using CommunityToolkit.Mvvm;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Velopack;

namespace ElbeVio.Pos.App.Services.Updates;

public static class PosUpdatesServiceCollectionExtensions
{
    /// <summary>
    /// Registra el servicio de actualización: el backend Velopack (sustituible), el ciclo de vida de la app,
    /// el almacén de la configuración (en <paramref name="dataDirectory"/>), la puerta de seguridad, el propio
    /// servicio y su <see cref="UpdatesViewModel"/>.
    /// </summary>
    public static IServiceCollection AddPosUpdates(this IServiceCollection services, string dataDirectory)
    {
        ArgumentNullException.ThrowIfNull(services);

        // TryAdd lets tests or the host register their own backend or lifetime first, and those
        // take priority.
        services.TryAddSingleton<IUpdateBackend, VelopackUpdateBackend>();
        services.TryAddSingleton<IAppLifetime, AvaloniaAppLifetime>();
        // The store is built here, once, with dataDirectory; it is not created through the
        // container.
        services.TryAddSingleton(new UpdateSettingsStore(dataDirectory));
        services.TryAddSingleton<UpdateSafetyGate>();
        services.TryAddSingleton<AppUpdateService>();
        // The hosted service comes from the same singleton, so the UI and the background loop
        // share one state.
        services.AddHostedService(sp => sp.GetRequiredService<AppUpdateService>());
        services.TryAddSingleton<UpdatesViewModel>();

        return services;
    }
}
