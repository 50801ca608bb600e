using System.Text.Json;

namespace ElbeVio.Pos.Core.Sales;

/// <summary>Preallocated issue position inputs for a sale.</summary>
public sealed record SaleIssuePosition(
    DateTimeOffset IssuedAt,
    int InvoiceSequence,
    long ChainSequence,
    string? PreviousHash);
