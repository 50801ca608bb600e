using System.Collections.Generic;

namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Modifier line in a pre-bill.
/// </summary>
public sealed record PreBillLineModifier
{
    public required string Name { get; init; }
    /// <summary>
    /// Amounts are whole cents in a long.
    /// </summary>
    public long PriceCents { get; init; }
}

/// <summary>
/// Line item in a pre-bill.
/// </summary>
public sealed record PreBillLine
{
    public required string Name { get; init; }
    public int Quantity { get; init; }
    public long UnitPriceCents { get; init; }
    /// <summary>
    /// Sent by the server as is, not derived from Quantity and UnitPriceCents here.
    /// </summary>
    public long TotalCents { get; init; }
    /// <summary>
    /// Defaults to empty, so a payload without modifiers deserializes to an empty list, never null.
    /// </summary>
    public IReadOnlyList<PreBillLineModifier> Modifiers { get; init; } =
        System.Array.Empty<PreBillLineModifier>();
    public double TaxRate { get; init; }
}
