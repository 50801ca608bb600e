namespace ElbeVio.Pos.Core.Sales;

/// <summary>Raised when a sale fails input coherence; <see cref="Issues"/> lists the problems.</summary>
public sealed class SaleValidationException(IReadOnlyList<CoherenceIssue> issues)
    : PosException("SALE_INVALID", "La venta no es coherente: " + string.Join("; ", issues))
{
    /// <summary>
    /// The list of problems carried with the failure; each entry prints as path and message.
    /// </summary>
    public IReadOnlyList<CoherenceIssue> Issues { get; } = issues;
}
