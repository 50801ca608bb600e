/*
 * Declares the cash-event outbox contract. Due OutboxCashEvent items are fetched in batches capped
 * by max, which defaults to ContractLimits.CashBatchMax. Their ids are passed back to mark them as
 * sending or as a failed attempt, and applying each CashResult yields a SyncStatus.
 */
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Data.Storage;

namespace ElbeVio.Pos.Data.Cash;

public interface ICashOutbox
{
    Task<IReadOnlyList<OutboxCashEvent>> GetDueAsync(int max = ContractLimits.CashBatchMax, CancellationToken cancellationToken = default);
    Task MarkSendingAsync(IReadOnlyCollection<string> eventIds, CancellationToken cancellationToken = default);
    Task<SyncStatus> ApplyResultAsync(CashResult result, CancellationToken cancellationToken = default);
    Task MarkAttemptFailedAsync(IReadOnlyCollection<string> eventIds, string errorCode, string message, CancellationToken cancellationToken = default);
    Task<int> RecoverInterruptedAsync(CancellationToken cancellationToken = default);
    Task<int> CountPendingAsync(CancellationToken cancellationToken = default);
}
