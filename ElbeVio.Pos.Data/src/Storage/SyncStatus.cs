/*
 * Outbox sync states with explicit integer values; ApplyResultAsync returns one of them for each
 * result it applies.
 */
namespace ElbeVio.Pos.Data.Storage;

public enum SyncStatus
{
    Pending = 0,
    Sending = 1,
    Created = 2,
    Duplicate = 3,
    Rejected = 4
}
