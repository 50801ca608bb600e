/*
 * An in-progress sale issuance that exposes its IssuedSale and is ended by CommitAsync,
 * CommitWithResultAsync or RollbackAsync; it is asynchronously disposable.
 */
using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Data.Sales;

public interface ISaleIssuance : IAsyncDisposable
{
    IssuedSale Issued { get; }
    Task CommitAsync(CancellationToken cancellationToken = default);
    Task CommitWithResultAsync(SaleResult result, CancellationToken cancellationToken = default);
    Task RollbackAsync(CancellationToken cancellationToken = default);
}
