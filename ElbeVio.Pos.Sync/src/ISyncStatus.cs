/*
 * Exposes the current sync snapshot, plus an event whose argument is a snapshot.
 */
namespace ElbeVio.Pos.Sync;

public interface ISyncStatus
{
    SyncSnapshot Current { get; }

    event EventHandler<SyncSnapshot>? Changed;
}
