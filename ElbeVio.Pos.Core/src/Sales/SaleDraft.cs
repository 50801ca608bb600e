/*
 * Carries a sale's unchecked input as an immutable record whose properties are set only in an
 * object initializer; the compiler rejects an initializer that omits TpvUserId or Lines, while
 * every other property falls back to its default, such as zero cents, false or null.
 */
using System.Diagnostics.CodeAnalysis;
using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Core.Sales;

/// <summary>The typed raw input of a sale.</summary>
public sealed record SaleDraft
{
    public SaleKind Kind { get; init; }

    public string? SaleId { get; init; }

    public string? OriginalSaleId { get; init; }

    public required string TpvUserId { get; init; }

    public string? CashSessionId { get; init; }
    public SaleOrderType OrderType { get; init; }

    public string? TableId { get; init; }
    public string? ServerOrderId { get; init; }
    public string? ServerOrderVersion { get; init; }
    /// <summary>
    /// Being required only forces the property to be assigned; an empty list still compiles.
    /// </summary>
    public required IReadOnlyList<SaleLineDraft> Lines { get; init; }

    /// <summary>Discount in cents; <c>0</c> by default.</summary>
    public long DiscountCents { get; init; }

    /// <summary>Tip in cents; <c>0</c> by default.</summary>
    public long TipCents { get; init; }
    /// <summary>
    /// Starts as an empty collection, so a draft built without payments has zero entries rather
    /// than null.
    /// </summary>
    public IReadOnlyList<SalePaymentDraft> Payments { get; init; } = [];
    public InvoiceType? InvoiceType { get; init; }
    public InvoiceRecipient? Recipient { get; init; }
    public InvoiceRectifies? Rectifies { get; init; }

    public bool SendToKitchen { get; init; }

    public SaleCustomer? Customer { get; init; }
}
