using System.Collections.Concurrent;
using System.Net.Http.Headers;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Data.Storage;
using Microsoft.Extensions.Logging;
using SkiaSharp;

namespace ElbeVio.Pos.App.Services;

/// <summary>Opciones de descarga de imágenes del catálogo.</summary>
public sealed class CatalogImageOptions
{
    public string? Directory { get; set; }
    public Func<HttpMessageHandler>? HttpMessageHandlerFactory { get; set; }
    /// <summary>Los botones de la carta son apretados; se sirven pequeños y moderados en memoria.</summary>
    public int ThumbnailWidth { get; set; } = 320;
    public int ThumbnailHeight { get; set; } = 240;
    /// <summary>
    /// 8 MiB per image.
    /// </summary>
    public long MaxDownloadBytes { get; set; } = 8 * 1024 * 1024;
    public int MaxConcurrency { get; set; } = 3;
    public int MaxAttempts { get; set; } = 3;
    public TimeSpan RequestTimeout { get; set; } = TimeSpan.FromSeconds(20);
    /// <summary>
    /// The attempt number scales the wait: attempt 1 waits 2 s, attempt 2 waits 4 s.
    /// </summary>
    public Func<int, TimeSpan> RetryDelay { get; set; } = attempt => TimeSpan.FromSeconds(2 * attempt);
    /// <summary>Tiempo de espera antes de reintentar una miniatura caída; nunca se reintenta cada vez que la carta vuelve a presentarse.</summary>
    public TimeSpan RetryFailedAfter { get; set; } = TimeSpan.FromMinutes(15);
    /// <summary>Máximo de miniaturas que se guardan en memoria.</summary>
    public int MemoryCapacity { get; set; } = 200;
}
