/*
 * Records that describe a sale before it is calculated: its lines, their modifiers, tax rate and
 * optional discount, and its payments. SaleCalculator applies the refund sign itself and takes
 * quantity and discounts by magnitude.
 */
namespace ElbeVio.Pos.Core.Sales;

public sealed record SaleModifierDraft(string ModifierId, string Name, long PriceCents);

public sealed record SaleLineDraft
{
    public string? LineId { get; init; }
    public string? ProductId { get; init; }
    public required string Name { get; init; }
    public required int Quantity { get; init; }
    public required long UnitPriceCents { get; init; }
    /// <summary>
    /// Defaults to an empty list so modifier prices can be summed without a null check.
    /// </summary>
    public IReadOnlyList<SaleModifierDraft> Modifiers { get; init; } = Array.Empty<SaleModifierDraft>();
    public required double TaxRate { get; init; }
    public long DiscountCents { get; init; }
    public string? Notes { get; init; }
}

public sealed record SalePaymentDraft(
    ElbeVio.Pos.Core.Contract.PaymentMethod Method,
    long AmountCents,
    long? TenderedCents = null,
    string? PaymentId = null);
