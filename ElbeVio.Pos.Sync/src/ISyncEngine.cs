using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Sync;

/// <summary>
/// Background sync of heartbeat plus queue drain.
/// </summary>
public interface ISyncEngine
{
    /// <summary>
    /// Starts the background loop. Errors in that loop are logged, not thrown to this caller.
    /// </summary>
    Task StartAsync(CancellationToken ct);
    /// <summary>
    /// One heartbeat + drain pass. Throws the underlying exception (e.g.
    /// <see cref="Http.ServerApiException"/>) so callers needing more detail than
    /// <see cref="ISyncStatus"/> — e.g. the admin's manual-sync surface — can show a
    /// truthful error. The background loop path already swallows and logs.
    /// </summary>
    Task SyncNowAsync(CancellationToken ct = default);
}
