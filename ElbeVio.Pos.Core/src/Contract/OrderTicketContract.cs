using System;
using System.Collections.Generic;

namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Data for the ticket/factura of a closed/paid order: restaurant, line items, breakdown
/// (gross/net/VAT) and totals (total/tender/change).
/// </summary>
public sealed record OrderTicket()
{
    public required OrderTicketRestaurant Restaurant { get; init; }
    public required OrderTicketOrder Order { get; init; }

    /// <summary>
    /// Lines, TaxBreakdown and Payments default to empty arrays, so readers can enumerate them
    /// without a null check when a ticket omits them.
    /// </summary>
    public IReadOnlyList<OrderTicketLine> Lines { get; init; } = Array.Empty<OrderTicketLine>();

    /// <summary>Order-level discount in cents (negative; 0 if none). The per-line discounts are in OrderTicketLine.DiscountAmountCents.</summary>
    public long DiscountCents { get; init; }

    /// <summary>
    /// Amounts are whole cents in a long, so 12.50 is stored as 1250 and sums stay exact without
    /// floating-point rounding.
    /// </summary>
    public long TotalCents { get; init; }
    public IReadOnlyList<SaleTaxBreakdownEntry> TaxBreakdown { get; init; } = Array.Empty<SaleTaxBreakdownEntry>();

    /// <summary>The tenders/payments received.</summary>
    public IReadOnlyList<OrderTicketPayment> Payments { get; init; } = Array.Empty<OrderTicketPayment>();

    /// <summary>The factura data (null if there is no invoice yet).</summary>
    public OrderTicketInvoice? Invoice { get; init; }
}

/// <summary>The invoice/factura data with its enrichment (number, type, timestamp and QR validatable in VERI*FACTU).</summary>
public sealed record OrderTicketInvoice()
{
    /// <summary>
    /// Number and AeatType must always be set. Type is only the optional display label derived from
    /// AeatType.
    /// </summary>
    public required string Number { get; init; }

    /// <summary>The printed label ("Factura"/"Ticket") = TpvInvoice.TypeDisplayName; AeatType is what feeds the type display.</summary>
    public string? Type { get; init; }

    /// <summary>The AEAT type: "N" => prints as "Invoice", "F2" => "Simplified Invoice". Required: it defines the label.</summary>
    public required string AeatType { get; init; }

    /// <summary>
    /// IssueDate is required even when OperationDate is null. As a DateTimeOffset it keeps the
    /// issuing offset.
    /// </summary>
    public required DateTimeOffset IssueDate { get; init; }

    /// <summary>The VERI*FACTU QR (validatable online). Key for the print.</summary>
    public string? QrUrl { get; init; }

    /// <summary>Whether to print the VERI*FACTU legend (real compliant invoice => true).</summary>
    public bool ShowVerifactuLegend { get; init; }

    /// <summary>The factura recipient (who receives the invoice); null until one is listed.</summary>
    public OrderTicketRecipient? Recipient { get; init; }

    /// <summary>The invoice numbers being replaced/rectified by this one (IssuedFacturas.RelatedInvoice = the one linked to the original); empty if not.</summary>
    public IReadOnlyList<string> Substitutes { get; init; } = Array.Empty<string>();

    /// <summary>The operation date (e.g., TpvInvoice.EventDate); null if it is not set.</summary>
    public DateTimeOffset? OperationDate { get; init; }
}

/// <summary>
/// Response of POST ticket: the ticket plus whether the order's payment terminal is a Getnet
/// (ExternalAuth, e.g. Payment_Method 77 EMV) — in that case the TPV does NOT create a
/// local TpvFacturas/VERI*FACTU sale, because the getnet already generates its own
/// facturas (with its own VERI*FACTU) at the POS.
/// </summary>
public sealed record OrderTicketResponse()
{
    /// <summary>
    /// Ticket and ServerTime are both required members, so every response carries them even when
    /// IsTerminalSale is false. A payload missing either fails required-member deserialization.
    /// </summary>
    public required OrderTicket Ticket { get; init; }

    /// <summary>true => Getnet/ExternalAuth terminal: the TPV does NOT build a local sale (the getnet already generated the factura).</summary>
    public bool IsTerminalSale { get; init; }

    /// <summary>Server time (only if IsTerminalSale): so the TPV uses the same sale.time as the CIL/VERI*FACTU of the getnet doc.</summary>
    public required DateTimeOffset ServerTime { get; init; }
}
