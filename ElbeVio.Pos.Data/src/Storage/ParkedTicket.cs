using System;

namespace ElbeVio.Pos.Data.Storage;

/// <summary>A parked ticket row as projected from <c>parked_tickets</c>. The TPV-only payload
/// lives in <see cref="PayloadJson"/>.</summary>
/// <remarks>A ticket may be associated with a resto table via
/// <see cref="TableId"/> / <see cref="TableName"/>. Rows without a table leave those
/// properties null; <see cref="IsForTable"/> exposes the predicate for callers.</remarks>
public sealed record ParkedTicket(
    string ParkedId,
    ParkedTicketStatus Status,
    string? Label,
    string? TpvUserId,
    string? CashSessionId,
    DateTimeOffset ParkedAt,
    int ItemCount,
    long TotalCents,
    string PayloadJson,
    DateTimeOffset? EndedAt = null)
{
    /// <summary>Slot id of the resto table this ticket is bound to, or null when the ticket
    /// is not bound to a table.</summary>
    public string? TableId { get; init; }

    /// <summary>Operator-visible short label of the bound resto table (e.g. "M1-T1"), or null
    /// when the ticket is not bound to a table.</summary>
    public string? TableName { get; init; }

    /// <summary>True when this row is bound to a resto table — i.e. <see cref="TableId"/> is
    /// not null.</summary>
    public bool IsForTable => TableId is not null;
}
