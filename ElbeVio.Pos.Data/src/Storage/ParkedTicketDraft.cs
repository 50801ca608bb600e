using System.Text.Json;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Cash;
using ElbeVio.Pos.Core.Sales;

namespace ElbeVio.Pos.Data.Storage;

/// <summary>What the park flow hands the repository: who parked it, a display label, the line
/// count and total (denormalised for the parked-ticket list), the verbatim cart JSON, and
/// optionally the table it belongs to.</summary>
public sealed record ParkedTicketDraft(string TpvUserId, string Label, int ItemCount, long TotalCents, string PayloadJson)
{
    public string? TableId { get; init; }
    public string? TableName { get; init; }
}
