/*
 * Turns a SaleDraft into an IssuedSale in one call, or into an ISaleIssuance that the caller later
 * commits or rolls back.
 */
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Sales;

namespace ElbeVio.Pos.Data.Sales;

public interface ISaleIssuer
{
    Task<IssuedSale> IssueAsync(SaleDraft draft, CancellationToken cancellationToken = default);
    Task<ISaleIssuance> BeginIssueAsync(SaleDraft draft, CancellationToken cancellationToken = default);
}
