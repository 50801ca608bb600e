using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Data.Storage;

namespace ElbeVio.Pos.Data.Cash;

/// <summary>A paid-in/paid-out movement as stored locally: the EFFECTIVE event (id needed to book a refund against it — one you took the money for), whose TPV it is, and whether THAT TPV's CC has it yet.</summary>
public sealed record CashMovementRecord(string EventId, DateTimeOffset At, string TpvUserId, CashMovementDirection Direction, long AmountCents, string Reason, SyncStatus SyncStatus);
