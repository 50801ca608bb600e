using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Data.Storage;

namespace ElbeVio.Pos.Data.Sales;

/// <summary>A sale waiting in the outbox.</summary>
/// <param name="SaleId">The sale's id.</param>
/// <param name="ChainSequence">The sale's chain position.</param>
/// <param name="CashSessionId">The cash session the sale was rung up in.</param>
/// <param name="PayloadJson">The <see cref="Sale"/> as JSON.</param>
/// <param name="Attempts">Prior submission attempts.</param>
public sealed record OutboxSale(
    string SaleId,
    long ChainSequence,
    string CashSessionId,
    string PayloadJson,
    int Attempts);

/// <summary>A sale as stored.</summary>
public sealed record StoredSale
{
    /// <summary>The sale's id.</summary>
    public required string SaleId { get; init; }

    /// <summary>Whether this is a sale or a credit.</summary>
    public required SaleKind Kind { get; init; }

    /// <summary>The invoice number.</summary>
    public required string InvoiceNumber { get; init; }

    /// <summary>Which sales document this is.</summary>
    public required InvoiceType InvoiceType { get; init; }

    /// <summary>When the sale was issued.</summary>
    public required DateTimeOffset IssuedAt { get; init; }

    /// <summary>The total in cents.</summary>
    public required long TotalCents { get; init; }

    /// <summary>The cash session the sale was rung up in.</summary>
    public required string CashSessionId { get; init; }

    /// <summary>The sale's chain position.</summary>
    public required long ChainSequence { get; init; }

    /// <summary>Where the outbox has got to with it.</summary>
    public required SyncStatus SyncStatus { get; init; }

    /// <summary>Submission attempts so far.</summary>
    public required int Attempts { get; init; }

    /// <summary>The earliest the next attempt should run, or <see langword="null"/> if none pending.</summary>
    public DateTimeOffset? NextAttemptAt { get; init; }

    /// <summary>The last error code.</summary>
    public string? LastErrorCode { get; init; }

    /// <summary>The last error message.</summary>
    public string? LastErrorMessage { get; init; }

    /// <summary>Warnings reported for the sale.</summary>
    public IReadOnlyList<string> Warnings { get; init; } = Array.Empty<string>();

    /// <summary>The order this sale was for, when it was for one.</summary>
    public string? OrderId { get; init; }

    /// <summary>The number of the order this sale was for, when there was one.</summary>
    public int? OrderNumber { get; init; }

    /// <summary>How many times the receipt has been printed.</summary>
    public required int PrintCount { get; init; }

    /// <summary>The <see cref="Sale"/> as JSON.</summary>
    public required string PayloadJson { get; init; }

    /// <summary>The number of the invoice this sale substitutes, when there is one.</summary>
    public string? SubstitutesInvoiceNumber { get; init; }

    /// <summary>The number of the invoice that invoiced this sale, when there is one.</summary>
    public string? InvoicedByNumber { get; init; }

    /// <summary>Deserializes <see cref="PayloadJson"/> into the <see cref="Sale"/>.</summary>
    public Sale ToSale() => PosJson.Deserialize<Sale>(PayloadJson);
}
