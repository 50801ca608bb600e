/*
 * Exercises the core sales rules without any storage. Draft makes a two-line sale at 10 % and 21 %
 * VAT, and Build issues it through SaleBuilder at a fixed time with a chosen sequence, chain
 * position and previous hash. The tests check totals, numbering, hashing, validation, refunds, the
 * Z report and JSON round trips.
 */
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Cash;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Sales;

namespace ElbeVio.Pos.Tests.Core;

public class SalesTests
{
    /// <summary>
    /// Series "A1" gives the "TA1-" ticket and "FA1-" invoice numbers, and the third value is the
    /// issuer CIF that the hash check uses.
    /// </summary>
    internal static readonly TerminalIdentity Terminal = new("A1", "INST-1", "B12345674");
    /// <summary>
    /// The +02:00 offset must survive into Verifactu.GeneratedAtTz.
    /// </summary>
    private static readonly DateTimeOffset Noon = new(2026, 5, 1, 12, 0, 0, TimeSpan.FromHours(2));

    /// <summary>
    /// Gross is 2 × 550 + 1 × 1000 = 2100. The cash payment is 2100 minus the discount, so it
    /// always matches the total.
    /// </summary>
    internal static SaleDraft Draft(long discountCents = 0, InvoiceRecipient? recipient = null, long? tendered = null) => new()
    {
        TpvUserId = "u1",
        Lines =
        [
            new SaleLineDraft { Name = "Caña", Quantity = 2, UnitPriceCents = 550, TaxRate = 10 },
            new SaleLineDraft { Name = "Vino", Quantity = 1, UnitPriceCents = 1000, TaxRate = 21 },
        ],
        DiscountCents = discountCents,
        Payments = [new SalePaymentDraft(PaymentMethod.Cash, 2100 - discountCents, tendered)],
        Recipient = recipient,
    };

    /// <summary>
    /// Sequence numbers a series, while chain orders the hash chain. Leaving previousHash null
    /// marks the start of a chain.
    /// </summary>
    internal static Sale Build(SaleDraft draft, int sequence = 1, long chain = 1, string? previousHash = null) =>
        SaleBuilder.Build(draft, Terminal, new SaleIssuePosition(Noon, sequence, chain, previousHash), PosIds.New());

    [Fact]
    public void Totals_spread_the_ticket_discount_over_the_vat_rates()
    {
        // Prices include VAT. The 210 discount is split by gross: 1100 at 10 % takes 110 and
        // becomes 990 = 900 + 90, and 1000 at 21 % takes 100 and becomes 900 = 744 + 156.
        var totals = SaleCalculator.Calculate(Draft(discountCents: 210));

        Assert.Equal(1890, totals.TotalCents);
        Assert.Equal(
            [(10.0, 900L, 90L), (21.0, 744L, 156L)],
            totals.Breakdown.Entries.Select(e => (e.TaxRate, e.BaseCents, e.TaxCents)));
    }

    [Fact]
    public void Builder_issues_a_simplified_ticket_then_a_full_invoice_chained_to_it()
    {
        // 5000 tendered on 2100 gives 2900 change.
        var ticket = Build(Draft(tendered: 5000));
        // Adding a recipient makes a full F1 invoice in its own FA series, which starts again at
        // 1, while the invoice still sits at chain 2 after the ticket's hash.
        var invoice = Build(Draft(recipient: new InvoiceRecipient { Name = "Cliente SL", Nif = "B12345674" }),
            sequence: 1, chain: 2, previousHash: ticket.Verifactu.Hash);

        Assert.Equal((InvoiceType.F2, "TA1-2026-000001"), (ticket.Invoice.Type, ticket.Invoice.Number));
        Assert.Equal((5000L, 2900L), (ticket.Payments[0].TenderedCents!.Value, ticket.Payments[0].ChangeCents!.Value));
        Assert.Equal((InvoiceType.F1, "FA1-2026-000001"), (invoice.Invoice.Type, invoice.Invoice.Number));
        Assert.Equal(ticket.Verifactu.Hash, invoice.Verifactu.PreviousHash);
        // Recomputing the hash from the issued sale and the CIF must reproduce the stored one.
        Assert.Equal(SaleBuilder.ComputeHash(invoice, Terminal.IssuerCif), invoice.Verifactu.Hash);
        Assert.Equal("2026-05-01T12:00:00+02:00", invoice.Verifactu.GeneratedAtTz);
    }

    [Fact]
    public void Validator_reports_a_tampered_total_and_payments_that_do_not_add_up()
    {
        var sale = Build(Draft());
        // Raising the total by one cent is reported both on totalCents and on payments, because
        // the payments no longer add up to it.
        var issues = SaleValidator.Validate(sale with { TotalCents = sale.TotalCents + 1 });

        Assert.Contains(issues, i => i.Path == "totalCents");
        Assert.Contains(issues, i => i.Path == "payments");
        // Build validates as well: a 1-cent card payment on a 2100 sale throws.
        Assert.Throws<SaleValidationException>(() => Build(Draft() with { Payments = [new SalePaymentDraft(PaymentMethod.Card, 1)] }));
    }

    [Fact]
    public void Partial_refund_returns_what_remains_with_negative_payments()
    {
        var original = Build(Draft());
        var caña = original.Lines[0].LineId;
        // Refunding one of the two cañas gives an R5 sale of -550, paid back in cash as a negative
        // payment.
        var refund = Build(RefundDrafts.PartialRefundOf(original, [new RefundLineRequest(caña, 1)], "u1"), chain: 2, previousHash: original.Verifactu.Hash);

        Assert.Equal((SaleKind.Refund, InvoiceType.R5, -550L), (refund.Kind, refund.Invoice.Type, refund.TotalCents));
        Assert.Equal([(PaymentMethod.Cash, -550L)], refund.Payments.Select(p => (p.Method, p.AmountCents)));
        var ledger = RefundLedger.Of(original, [refund]);
        Assert.Equal(1, ledger.RemainingQuantity(caña));
        // With the earlier refund passed in, only one caña remains, so asking for two fails with
        // REFUND_EXCEEDS_SOLD.
        var tooMany = Assert.Throws<PosException>(() => RefundDrafts.PartialRefundOf(
            original, [new RefundLineRequest(caña, 2)], "u1", new PartialRefundOptions { PreviousRefunds = [refund] }));
        Assert.Equal("REFUND_EXCEEDS_SOLD", tooMany.Code);
    }

    [Fact]
    public void Z_report_nets_refunds_and_movements_into_the_expected_cash()
    {
        var sale = Build(Draft());
        var refund = Build(RefundDrafts.FullRefundOf(sale, "u1"), chain: 2);
        var card = Build(Draft() with { Payments = [new SalePaymentDraft(PaymentMethod.Card, 2100)] }, sequence: 2, chain: 3);
        CashMovement[] movements =
        [
            new() { Direction = CashMovementDirection.In, AmountCents = 1000, Reason = "Cambio" },
            new() { Direction = CashMovementDirection.Out, AmountCents = 300, Reason = "Proveedor" },
        ];

        // With a float of 5000, cash nets to 2100 - 2100 = 0, so expected cash is 5000 + 1000 -
        // 300. The sales are passed out of order, yet the first and last numbers come out as
        // 000001 and 000002.
        var z = ZReportCalculator.Compute(5000, [card, refund, sale], movements);

        Assert.Equal((2, 1), (z.SalesCount!.Value, z.RefundCount!.Value));
        Assert.Equal((0L, 2100L, -2100L), (z.CashCents!.Value, z.CardCents!.Value, z.RefundsCents!.Value));
        Assert.Equal(5000 + 1000 - 300, z.ExpectedCashCents);
        Assert.Equal(("TA1-2026-000001", "TA1-2026-000002"), (z.FirstInvoiceNumber, z.LastInvoiceNumber));
    }

    [Fact]
    public void Cash_events_and_sales_round_trip_through_the_wire_json()
    {
        var sale = Build(Draft(tendered: 2500));
        // The Z report uses a float of 0 over one 2100 sale, with 4200 counted. The notes " fin "
        // come back as "fin".
        var close = CashEvents.Close(PosIds.New(), "u1", Noon, 4200, ZReportCalculator.Compute(0, [sale], []), notes: " fin ");

        var json = PosJson.Serialize<CashEvent>(close);
        var back = Assert.IsType<CashCloseEvent>(PosJson.Deserialize<CashEvent>(json));

        // The "type" field carries the event kind, and it is what lets the base CashEvent
        // deserialize as a CashCloseEvent.
        Assert.Contains("\"type\":\"CLOSE\"", json);
        Assert.Equal(("fin", 4200L, 2100L), (back.Close.Notes, back.Close.CountedCents, back.Close.ZReport.TotalSalesCents!.Value));
        Assert.Equal(close.At, back.At);
        var saleBack = PosJson.Deserialize<Sale>(PosJson.Serialize(sale));
        // Serialising the reread sale must give the same JSON, and the reread sale must still
        // validate.
        Assert.Equal(PosJson.Serialize(sale), PosJson.Serialize(saleBack));
        Assert.Empty(SaleValidator.Validate(saleBack));
    }
}
