/*
 * Declares the sales outbox contract, shaped like the cash outbox. Due OutboxSale items come in
 * batches capped by max, which defaults to ContractLimits.SalesBatchMax. Sale ids are passed back
 * to mark them as sending or as a failed attempt, and applying each SaleResult gives a SyncStatus.
 */
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Data.Storage;

namespace ElbeVio.Pos.Data.Sales;

public interface ISalesOutbox
{
    Task<IReadOnlyList<OutboxSale>> GetDueAsync(int max = ContractLimits.SalesBatchMax, CancellationToken cancellationToken = default);
    Task MarkSendingAsync(IReadOnlyCollection<string> saleIds, CancellationToken cancellationToken = default);
    Task<SyncStatus> ApplyResultAsync(SaleResult result, CancellationToken cancellationToken = default);
    Task MarkAttemptFailedAsync(IReadOnlyCollection<string> saleIds, string errorCode, string message, CancellationToken cancellationToken = default);
    Task<int> RecoverInterruptedAsync(CancellationToken cancellationToken = default);
    Task<int> CountPendingAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// A per-session check keyed by cashSessionId that returns a bool.
    /// </summary>
    Task<bool> HasUnresolvedSalesAsync(string cashSessionId, CancellationToken cancellationToken = default);
}
