using System;
using System.Collections.Generic;

namespace ElbeVio.Pos.Core.Contract
{
    /// <summary>
    /// One row in the history list, plus drill-in detail (lines + invoice)
    /// so the staff app can paint the day from a single payload.
    /// </summary>
    public sealed record HistoryOrder
    {
        /// <summary>
        /// Id is the record key, while OrderNumber is the display number, which can be zero when it
        /// was never set.
        /// </summary>
        public required string Id { get; init; }
        public int OrderNumber { get; init; }
        public required DateTimeOffset CreatedAt { get; init; }
        public required string Status { get; init; }
        public required string Type { get; init; }
        public string? Source { get; init; }
        public required string Channel { get; init; }
        public string? TableName { get; init; }
        public string? CustomerName { get; init; }
        public string? CustomerPhone { get; init; }
        public string? Notes { get; init; }

        /// <summary>
        /// Customer record id. Distinct from
        /// <see cref="CustomerPhone"/> — that's the denormalised
        /// copy carried on the order row; this references the shared
        /// customer record.
        /// </summary>
        public string? CustomerId { get; init; }

        /// <summary>
        /// Staff selected on the TPV when the order was placed.
        /// </summary>
        public string? TpvUserId { get; init; }
        public string? TpvUserName { get; init; }

        /// <summary>
        /// Terminal that placed the order and its display name.
        /// </summary>
        public string? TerminalId { get; init; }
        public string? TerminalName { get; init; }

        /// <summary>True when this terminal placed the order.</summary>
        public bool IsThisTerminal { get; init; }

        /// <summary>
        /// True when the order was tied to a terminal.
        /// </summary>
        public bool IsTerminalSale { get; init; }
        /// <summary>
        /// Paid state is its own flag, so an order can be paid without an invoice or the reverse.
        /// </summary>
        public bool IsPaid { get; init; }

        /// <summary>
        /// Distinct payment methods attached to this order, useful for
        /// "Cash + Card" style badges. Empty by default.
        /// </summary>
        public IReadOnlyList<string> PaymentMethods { get; init; } = Array.Empty<string>();
        /// <summary>
        /// Money is held as whole cents in a long, so totals never pick up floating-point rounding;
        /// 12.50 travels as 1250.
        /// </summary>
        public long TotalCents { get; init; }
        /// <summary>
        /// Discount, tip and refund sit beside the total as separate amounts, so a badge or summary
        /// can show each without re-adding lines.
        /// </summary>
        public long DiscountCents { get; init; }
        public long TipCents { get; init; }
        public long RefundedCents { get; init; }

        /// <summary>
        /// Invoice data when this order has been invoiced; otherwise null.
        /// </summary>
        public HistoryOrderInvoice? Invoice { get; init; }

        /// <summary>
        /// Per-line drill-in. Empty by default.
        /// </summary>
        public IReadOnlyList<HistoryOrderLine> Lines { get; init; } = Array.Empty<HistoryOrderLine>();
    }

    /// <summary>
    /// Orders of one day, with the day, its timezone and the server time.
    /// </summary>
    public sealed record OrderHistoryResponse
    {
        /// <summary>
        /// The day travels as a string paired with an optional timezone, so the app shows the
        /// server's day instead of re-deriving it from its own clock.
        /// </summary>
        public required string Date { get; init; }
        public string? Timezone { get; init; }
        public IReadOnlyList<HistoryOrder> Orders { get; init; } = Array.Empty<HistoryOrder>();
        /// <summary>
        /// ServerTime is required so the app can compare its clock against the server's when
        /// showing recent orders.
        /// </summary>
        public required DateTimeOffset ServerTime { get; init; }
    }

    /// <summary>
    /// Lightweight projection of a customer for the customer picker,
    /// with contact details and the fiscal-profile block
    /// (<c>FiscalName</c> / <c>FiscalNif</c> / <c>FiscalAddress</c>).
    /// </summary>
    public sealed record CustomerSearchResult
    {
        public required string Id { get; init; }
        public string? Name { get; init; }
        public string? Email { get; init; }
        public string? Phone { get; init; }
        public string? FiscalName { get; init; }
        /// <summary>
        /// Fiscal fields are all optional; a customer without a fiscal profile leaves them null.
        /// </summary>
        public string? FiscalNif { get; init; }
        public string? FiscalAddress { get; init; }
    }

    public sealed record CustomerSearchResponse
    {
        /// <summary>
        /// Starts empty, so a search with no matches serialises an empty list, never null.
        /// </summary>
        public IReadOnlyList<CustomerSearchResult> Customers { get; init; } = Array.Empty<CustomerSearchResult>();
        public required DateTimeOffset ServerTime { get; init; }
    }
}
