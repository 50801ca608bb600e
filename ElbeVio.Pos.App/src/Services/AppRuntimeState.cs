using System.Threading;

namespace ElbeVio.Pos.App.Services;

/// <summary>
/// Process-level guards shared through DI.
/// </summary>
public sealed class AppRuntimeState
{
    /// <summary>
    /// 0 means unclaimed and 1 means claimed. It is only touched through Interlocked, so two racing
    /// callers cannot both see 0.
    /// </summary>
    private int _syncStarted;

    /// <summary>
    /// Claims the one-time sync start; true only for the first caller, so a second arrival is a
    /// no-op rather than a duplicate start.
    /// </summary>
    public bool TryBeginSyncStart() => Interlocked.Exchange(ref _syncStarted, 1) == 0;

    /// <summary>Releases the one-time claim when the start could not complete.</summary>
    public void ResetSyncStart() => Interlocked.Exchange(ref _syncStarted, 0);
}
