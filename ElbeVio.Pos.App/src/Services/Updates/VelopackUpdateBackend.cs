using Velopack;

namespace ElbeVio.Pos.App.Services.Updates;

/// <summary>Instantánea de una actualización disponible: basta para mostrarla y para bajarla.</summary>
public sealed record UpdateCandidate(
    string        Version,
    string        NotesMarkdown,
    long          SizeBytes,
    object?       Native = null);

/// <summary>
/// Backend sobre Velopack (github.com/velopack/velopack).
/// Única clase que referencia el paquete: mañana se sustituye sin tocar el servicio ni la UI.
/// </summary>
public sealed class VelopackUpdateBackend : IUpdateBackend
{
    // El UpdateManager se crea una sola vez por URL y canal: cada comprobación reutiliza la misma instancia.
    readonly Lock _gate = new();
    (string Feed, UpdateManager Manager)? _cached;

    /// <summary>
    /// Both properties go through TryManager, so they report false or null instead of throwing when
    /// the manager cannot be created.
    /// </summary>
    public bool    IsInstalled      => TryManager(null)?.IsInstalled == true;
    public string? InstalledVersion => TryManager(null)?.CurrentVersion?.ToString();

    /// <summary>
    /// A pending candidate carries the downloaded asset as Native, which ApplyAfterExit accepts
    /// directly without a new check.
    /// </summary>
    public UpdateCandidate? GetPending(UpdateFeed feed)
        => Manager(feed).UpdatePendingRestart is { } pending ? From(pending) : null;

    public async Task<UpdateCandidate?> CheckAsync(UpdateFeed feed, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        var update = await Manager(feed).CheckForUpdatesAsync().ConfigureAwait(false);
        // Native keeps the whole UpdateInfo because DownloadAsync needs it; a candidate built only
        // from the asset cannot be downloaded.
        return update is null ? null : From(update.TargetFullRelease) with { Native = update };
    }

    public Task DownloadAsync(UpdateFeed feed, UpdateCandidate candidate, Action<int>? progress, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(candidate);
        // Only candidates returned by CheckAsync pass here; one from GetPending holds a
        // VelopackAsset and throws.
        var info = candidate.Native as UpdateInfo
            ?? throw new InvalidOperationException("La actualización no viene de una comprobación.");
        return Manager(feed).DownloadUpdatesAsync(info, progress, ct);
    }

    public void ApplyAfterExit(UpdateFeed feed, UpdateCandidate candidate, bool silent, bool restart)
    {
        ArgumentNullException.ThrowIfNull(candidate);
        // Velopack necesita la publicación en sí para arrancar el instalador. Un VelopackAsset
        // (pendiente de reinicio) ya la lleva; de un UpdateInfo (recién comprobada) se toma la
        // publicación de destino.
        var asset = candidate.Native switch
        {
            UpdateInfo info       => info.TargetFullRelease,
            VelopackAsset downloaded => downloaded,
            _ => null
        };
        // Any other Native value leaves asset null, and that null is passed on to Velopack as it
        // is.
        Manager(feed).WaitExitThenApplyUpdates(asset, silent, restart, []);
    }

    static UpdateCandidate From(VelopackAsset asset)
        => new(asset.Version?.ToString() ?? "?", asset.NotesMarkdown, asset.Size, asset);

    UpdateManager Manager(UpdateFeed feed)
    {
        // The key joins URL and channel, so changing either one in updates.json replaces the
        // cached manager on the next call.
        var key = feed.Url + "|" + feed.Channel;
        using (_gate.EnterScope())
        {
            // Only the last feed is cached; switching back and forth between two feeds builds a
            // new manager each time.
            if (_cached is { } cached && cached.Feed == key) return cached.Manager;
            var options = new UpdateOptions { ExplicitChannel = feed.Channel };
            // Velopack reads a folder feed from a plain path, not from a file:// address.
            var manager = new UpdateManager(feed.Url.IsFile ? feed.Url.LocalPath : feed.Url.ToString(), options, null);
            _cached = (key, manager);
            return manager;
        }
    }

    UpdateManager? TryManager(UpdateFeed? feed)
    {
        // Consultas desde la UI: se reutiliza el administrador ya creado o se crea uno provisional.
        try
        {
            using (_gate.EnterScope())
                return _cached?.Manager ?? Manager(feed ?? new UpdateFeed(new Uri("https://localhost/downloads/pos/"), null, "comprobacion"));
        }
        catch (Exception)
        {
            // Velopack no instalado: no es un error. La comprobación sí fallará y se mostrará.
            return null;
        }
    }
}
