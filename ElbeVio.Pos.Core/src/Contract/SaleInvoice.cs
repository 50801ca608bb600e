namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Fiscal snapshot recorded on every paid sale (RD 1007/2023 mandatory data).
/// All fields are immutable once the sale reaches a paid state.
/// </summary>
public sealed record SaleInvoice
{
    /// <summary>
    /// Public invoice number as seen by the customer (e.g. <c>F-2026-00042</c>).
    /// </summary>
    public required string Number { get; init; }

    /// <summary>
    /// Series identifier.
    /// </summary>
    public required string Series { get; init; }

    /// <summary>
    /// Fiscal year of issue.
    /// </summary>
    public required int FiscalYear { get; init; }

    /// <summary>
    /// Sequential number within the series and fiscal year.
    /// </summary>
    public required int Sequence { get; init; }

    /// <summary>
    /// Document type code (simplified, standard or rectificative).
    /// </summary>
    public required InvoiceType Type { get; init; }

    /// <summary>
    /// Issue timestamp with offset.
    /// </summary>
    public required DateTimeOffset IssuedAt { get; init; }

    /// <summary>
    /// Recipient data (optional).
    /// </summary>
    public InvoiceRecipient? Recipient { get; init; }

    /// <summary>
    /// Rectification reference (optional).
    /// </summary>
    public InvoiceRectifies? Rectifies { get; init; }
}
