/*
 * Immutable records that carry the data for an order ticket: the venue's identity, the order
 * header, priced lines with their modifiers, payments and an optional recipient. Money is held as
 * whole cents in long fields.
 */
namespace ElbeVio.Pos.Core.Contract;

public sealed record OrderTicketRestaurant
{
    public required string Name { get; init; }
    public string? LegalName { get; init; }
    public string? Cif { get; init; }
    public string? Address { get; init; }
}

public sealed record OrderTicketOrder
{
    public required string Id { get; init; }
    public int OrderNumber { get; init; }
    public required System.DateTimeOffset CreatedAt { get; init; }
    public string? Type { get; init; }
    public string? TableName { get; init; }
    public string? TpvUserName { get; init; }
}

public sealed record OrderTicketModifier
{
    public required string Name { get; init; }
    /// <summary>
    /// Price in cents. Nothing here ties it to the line's UnitPriceCents or TotalCents, which are
    /// each set on their own.
    /// </summary>
    public long PriceCents { get; init; }
}

public sealed record OrderTicketLine
{
    public required string Name { get; init; }
    public int Quantity { get; init; }
    public long UnitPriceCents { get; init; }
    /// <summary>
    /// Defaults to an empty list, so a line built without modifiers enumerates as none rather than
    /// null.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<OrderTicketModifier> Modifiers { get; init; } = [];
    public long TotalCents { get; init; }
    public double TaxRate { get; init; }
}

public sealed record OrderTicketPayment
{
    public required string Method { get; init; }
    public long AmountCents { get; init; }
}

public sealed record OrderTicketRecipient
{
    public required string Name { get; init; }
    public string? Nif { get; init; }
    public string? Address { get; init; }
}
