using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using Avalonia.Media.Imaging;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Data;
using Microsoft.Extensions.Logging;

namespace ElbeVio.Pos.App.Services;

/// <summary>
/// Imágenes del catálogo guardadas en este equipo: descarga cada URL de producto y categoría,
/// la reduce a miniatura (<see cref="ImageThumbnailer"/>) y la deja en el directorio de datos, de
/// modo que la carta se ve igual sin conexión. Avisa con <see cref="ImageReady"/> cuando llega una.
/// </summary>
public sealed class CatalogImageCache
{
    private readonly CatalogImageOptions _options;
    private readonly ILogger<CatalogImageCache> _log;
    private readonly string _directory;
    private readonly HttpClient _http;
    private readonly SemaphoreSlim _slots;
    private readonly ConcurrentDictionary<string, Bitmap> _memory = new(StringComparer.Ordinal);
    private readonly ConcurrentDictionary<string, DateTimeOffset> _failed = new(StringComparer.Ordinal);
    private readonly ConcurrentDictionary<string, Task<bool>> _running = new(StringComparer.Ordinal);
    private int _referenced;
    private DateTimeOffset? _lastRun;

    public CatalogImageCache(CatalogImageOptions options, PosAppOptions appOptions, ILogger<CatalogImageCache> log)
    {
        ArgumentNullException.ThrowIfNull(options);
        ArgumentNullException.ThrowIfNull(appOptions);
        _options = options;
        _log = log;
        _directory = options.Directory
            ?? Path.Combine(appOptions.DataDirectory ?? PosDataPaths.DefaultDataDirectory(), "images");
        _http = new HttpClient(options.HttpMessageHandlerFactory?.Invoke() ?? new HttpClientHandler())
        {
            Timeout = options.RequestTimeout,
        };
        _slots = new SemaphoreSlim(Math.Max(1, options.MaxConcurrency));
    }

    /// <summary>Una imagen acaba de quedar guardada; el argumento es su URL sin espacios.</summary>
    public event EventHandler<string>? ImageReady;

    public CatalogImageStatus Status => new(
        StoredCount(), Volatile.Read(ref _referenced), _failed.Count, !_running.IsEmpty, _lastRun);

    /// <summary>Las URL de imagen de las categorías y los productos, sin repetir.</summary>
    public static IReadOnlyList<string> UrlsOf(CatalogResponse catalog)
    {
        ArgumentNullException.ThrowIfNull(catalog);
        return catalog.Categories.Select(c => c.ImageUrl)
            .Concat(catalog.Products.Select(p => p.ImageUrl))
            .Where(url => !string.IsNullOrWhiteSpace(url))
            .Select(url => url!.Trim())
            .Distinct(StringComparer.Ordinal)
            .ToList();
    }

    /// <summary>Descarga en segundo plano lo que falte de la carta; lo que falló hace poco espera su turno.</summary>
    public void Schedule(CatalogResponse catalog)
    {
        var urls = UrlsOf(catalog);
        Volatile.Write(ref _referenced, urls.Count);
        var now = DateTimeOffset.UtcNow;
        foreach (var url in urls)
        {
            if (IsStored(url) || !IsDownloadable(url)) continue;
            if (_failed.TryGetValue(url, out var at) && now - at < _options.RetryFailedAfter) continue;
            _ = DownloadAsync(url);
        }
    }

    /// <summary>
    /// Descarga todas las que falten (también las que fallaron hace poco) y borra del disco las que
    /// la carta ya no usa.
    /// </summary>
    public async Task<CatalogImageSyncResult> SyncAsync(CatalogResponse catalog)
    {
        var wanted = UrlsOf(catalog);
        Volatile.Write(ref _referenced, wanted.Count);
        int downloaded = 0, already = 0, failed = 0, skipped = 0;
        var pending = new List<Task<bool>>();
        foreach (var url in wanted)
        {
            if (IsStored(url)) already++;
            else if (!IsDownloadable(url)) skipped++;
            else pending.Add(DownloadAsync(url));
        }

        foreach (var ok in await Task.WhenAll(pending).ConfigureAwait(false))
        {
            if (ok) downloaded++;
            else failed++;
        }

        var keep = wanted.Select(FileName).ToHashSet(StringComparer.Ordinal);
        int deleted = 0;
        if (Directory.Exists(_directory))
        {
            foreach (var file in Directory.EnumerateFiles(_directory, "*.img"))
            {
                if (keep.Contains(Path.GetFileName(file))) continue;
                try
                {
                    File.Delete(file);
                    deleted++;
                }
                catch (IOException ex)
                {
                    _log.LogDebug(ex, "No se pudo borrar la imagen {File}", file);
                }
            }
        }

        _lastRun = DateTimeOffset.UtcNow;
        return new CatalogImageSyncResult(wanted.Count, downloaded, already, failed, skipped, deleted);
    }

    public bool IsStored(string url) => File.Exists(PathOf(url));

    /// <summary>La miniatura si ya está en memoria; si no, null (se lee con <see cref="GetBitmapAsync"/>).</summary>
    public Bitmap? TryGetBitmap(string url) => _memory.TryGetValue(url.Trim(), out var bitmap) ? bitmap : null;

    /// <summary>Lee la miniatura guardada en disco, fuera del hilo de la interfaz; null si no está o no se puede leer.</summary>
    public async Task<Bitmap?> GetBitmapAsync(string url)
    {
        var key = url.Trim();
        if (_memory.TryGetValue(key, out var cached)) return cached;
        var path = PathOf(key);
        if (!File.Exists(path)) return null;
        try
        {
            var bitmap = await Task.Run(() =>
            {
                using var stream = File.OpenRead(path);
                return new Bitmap(stream);
            }).ConfigureAwait(false);
            if (_memory.Count >= Math.Max(1, _options.MemoryCapacity)) _memory.Clear();
            return _memory.GetOrAdd(key, bitmap);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or InvalidOperationException)
        {
            _log.LogDebug(ex, "No se pudo leer la imagen guardada {Url}", key);
            return null;
        }
    }

    private Task<bool> DownloadAsync(string url) => _running.GetOrAdd(url, u => RunDownloadAsync(u));

    private async Task<bool> RunDownloadAsync(string url)
    {
        await _slots.WaitAsync().ConfigureAwait(false);
        try
        {
            for (var attempt = 1; attempt <= Math.Max(1, _options.MaxAttempts); attempt++)
            {
                try
                {
                    var bytes = await FetchAsync(url).ConfigureAwait(false);
                    var thumbnail = bytes is null ? null : ImageThumbnailer.CreateThumbnail(bytes, _options.ThumbnailWidth, _options.ThumbnailHeight);
                    if (thumbnail is null)
                    {
                        // No es una imagen legible: reintentar no lo arregla.
                        break;
                    }

                    Directory.CreateDirectory(_directory);
                    var path = PathOf(url);
                    var temporary = path + ".tmp";
                    await File.WriteAllBytesAsync(temporary, thumbnail).ConfigureAwait(false);
                    File.Move(temporary, path, overwrite: true);
                    _failed.TryRemove(url, out _);
                    ImageReady?.Invoke(this, url);
                    return true;
                }
                catch (Exception ex) when (ex is HttpRequestException or IOException or TaskCanceledException or UnauthorizedAccessException)
                {
                    _log.LogDebug(ex, "Intento {Attempt} de descargar {Url} fallido", attempt, url);
                    if (attempt < _options.MaxAttempts)
                        await Task.Delay(_options.RetryDelay(attempt)).ConfigureAwait(false);
                }
            }

            _failed[url] = DateTimeOffset.UtcNow;
            return false;
        }
        finally
        {
            _slots.Release();
            _running.TryRemove(url, out _);
        }
    }

    /// <summary>Los bytes de la URL, o null si pasan del tope de tamaño.</summary>
    private async Task<byte[]?> FetchAsync(string url)
    {
        using var response = await _http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        if (response.Content.Headers.ContentLength > _options.MaxDownloadBytes) return null;
        await using var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        using var buffer = new MemoryStream();
        var chunk = new byte[81920];
        int read;
        while ((read = await stream.ReadAsync(chunk).ConfigureAwait(false)) > 0)
        {
            if (buffer.Length + read > _options.MaxDownloadBytes) return null;
            buffer.Write(chunk, 0, read);
        }

        return buffer.ToArray();
    }

    private static bool IsDownloadable(string url) =>
        Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);

    private int StoredCount() => Directory.Exists(_directory) ? Directory.EnumerateFiles(_directory, "*.img").Count() : 0;

    private string PathOf(string url) => Path.Combine(_directory, FileName(url.Trim()));

    private static string FileName(string url) =>
        Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(url))) + ".img";
}
