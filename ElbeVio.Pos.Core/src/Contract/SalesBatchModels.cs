using System.Text.Json;

namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// A single sale as sent to the backend for ingestion.
/// </summary>
public sealed record Sale
{
    /// <summary>
    /// Because members are marked required, System.Text.Json rejects a payload that is missing any
    /// of them, instead of leaving them null or zero.
    /// </summary>
    public required string SaleId { get; init; }
    public required SaleKind Kind { get; init; }
    public string? OriginalSaleId { get; init; }
    /// <summary>
    /// The DateTimeOffset keeps the till's UTC offset along with the instant.
    /// </summary>
    public required DateTimeOffset IssuedAt { get; init; }
    public required string TpvUserId { get; init; }
    public required string CashSessionId { get; init; }
    public required SaleOrderType OrderType { get; init; }
    public string? TableId { get; init; }

    /// <summary>
    /// ID of a server-side order this ticket belongs to, or null for a
    /// stand-alone ticket with no such order behind it.
    /// </summary>
    public string? ServerOrderId { get; init; }
    /// <summary>
    /// Version token of the order in <see cref="ServerOrderId"/>; only
    /// meaningful when that ID is set.
    /// </summary>
    public string? ServerOrderVersion { get; init; }

    public required IReadOnlyList<SaleLine> Lines { get; init; }
    /// <summary>
    /// Amounts are whole cents in a long, so sums and comparisons avoid floating-point rounding.
    /// This field is not required, so when it is omitted from the JSON it stays 0.
    /// </summary>
    public long DiscountCents { get; init; }
    /// <summary>
    /// Tips are also optional and default to 0 cents when absent.
    /// </summary>
    public long TipCents { get; init; }
    public required long TotalCents { get; init; }
    public required IReadOnlyList<SaleTaxBreakdownEntry> TaxBreakdown { get; init; }
    public required IReadOnlyList<SalePayment> Payments { get; init; }
    public required SaleInvoice Invoice { get; init; }
    public required SaleVerifactu Verifactu { get; init; }

    /// <summary>
    /// The sale's kitchen projection, or null when there is none.
    /// </summary>
    public SaleKitchen? Kitchen { get; init; }

    /// <summary>
    /// Optional linked customer, or null when none was linked.
    /// </summary>
    public SaleCustomer? Customer { get; init; }
}

/// <summary>
/// A batch of sales to ingest in one call.
/// </summary>
public sealed record SalesBatchRequest
{
    public required IReadOnlyList<Sale> Sales { get; init; }
}

/// <summary>
/// Structured per-item failure for a <see cref="SaleResult"/>.
/// <para>
/// <see cref="Details"/> is kept as a free-form JSON element so its shape can
/// evolve without this type changing.
/// </para>
/// </summary>
public sealed record ItemError
{
    public required string Code { get; init; }
    public required string Message { get; init; }
    /// <summary>
    /// This is null when the error carries no details. Callers must inspect its ValueKind before
    /// reading a particular shape.
    /// </summary>
    public JsonElement? Details { get; init; }
}

/// <summary>
/// Per-item outcome of a sale in a batch.
/// </summary>
public sealed record SaleResult
{
    /// <summary>
    /// Each result carries its SaleId so it can be matched to the sale it answers.
    /// </summary>
    public required string SaleId { get; init; }
    public required BatchItemStatus Status { get; init; }
    public string? OrderId { get; init; }
    public int? OrderNumber { get; init; }
    public string? InvoiceNumber { get; init; }
    /// <summary>
    /// Non-fatal issues reported for this item.
    /// </summary>
    public IReadOnlyList<string>? Warnings { get; init; }
    public ItemError? Error { get; init; }
}

/// <summary>
/// Response to a <see cref="SalesBatchRequest"/>, with one result per sale.
/// </summary>
public sealed record SalesBatchResponse
{
    public required IReadOnlyList<SaleResult> Results { get; init; }
    public required DateTimeOffset ServerTime { get; init; }
}
