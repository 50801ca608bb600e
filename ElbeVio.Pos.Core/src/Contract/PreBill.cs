namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Full receipt snapshot for the
/// <c>cashier.print.prebill</c> action. Computed server-side from the
/// cached open order; the cash-drawer app stuffs it verbatim into the
/// <c>receipts</c> table on the outbox row and forwards it to
/// <c>/v0.3/printer/print-copy.php</c> as the inline
/// <c>receipt_payload</c> object.
/// </summary>
public sealed record PreBill
{
    public required string OrderId { get; init; }
    /// <summary>
    /// Plain int with no required modifier, so an omitted value reads as 0 rather than failing
    /// construction.
    /// </summary>
    public int OrderNumber { get; init; }
    public string? TableName { get; init; }
    /// <summary>
    /// Nullable, so an unset guest count stays distinct from an explicit zero.
    /// </summary>
    public int? Guests { get; init; }
    public string? CustomerName { get; init; }
    /// <summary>
    /// Required like OrderId and PrintedAt: an initializer that omits any of them fails to compile.
    /// </summary>
    public required PreBillRestaurant Restaurant { get; init; }
    public string? TpvUserName { get; init; }

    /// <summary>
    /// Server-clock ISO-8601 UTC timestamp. Renders as the
    /// <c>Fecha:</c> row on the 4"×6" card and as the
    /// <c>&lt;CR&gt;&lt;LF&gt;Fecha: …</c> line on the ESC/POS 80 mm
    /// pre-cuenta. Always ISO-8601 UTC here (no UTC offset applied at
    /// this layer) — the renderer formats it for the operator's
    /// <c>Fecha:</c> display.
    /// </summary>
    public required System.DateTimeOffset PrintedAt { get; init; }

    /// <summary>
    /// Defaults to an empty array rather than null, so a bill built without lines still serialises
    /// and enumerates safely; SubtotalCents is expected to equal the sum of these lines.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<PreBillLine> Lines { get; init; }
        = System.Array.Empty<PreBillLine>();

    /// <summary>Sum of <c>lines[].lineTotalCents</c> BEFORE the order-level discount/fee/tip.</summary>
    public long SubtotalCents { get; init; }

    /// <summary>Order-level discount (cents, NEGATIVE). Zero when no discount applied.</summary>
    public long DiscountCents { get; init; }

    /// <summary>Delivery fee (cents, ≥0). Zero for non-delivery orders.</summary>
    public long DeliveryFeeCents { get; init; }

    /// <summary>Voluntary tip (cents, ≥0). Zero when the cashier doesn't capture one.</summary>
    public long TipCents { get; init; }

    /// <summary>Running total at print time (cents, ≥0).</summary>
    public long TotalCents { get; init; }

    /// <summary>Sum of <c>okPayments</c> at print time (cents, ≥0).</summary>
    public long PaidCents { get; init; }

    /// <summary>
    /// Defaults to an empty array, so a receipt without a tax breakdown enumerates to nothing
    /// instead of throwing on null.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<SaleTaxBreakdownEntry> TaxBreakdown { get; init; }
        = System.Array.Empty<SaleTaxBreakdownEntry>();

    /// <summary>
    /// Optional informational per-guest split. <c>null</c> when the
    /// cashier hasn't entered a guest count yet on the PreBill modal.
    /// Surfaces as the tail of the Importe-total line on the 4"×6"
    /// card via <see cref="PreBillFormat.FormatPerGuestSuffix"/>; never
    /// gates the actual charge.
    /// </summary>
    public long? PerGuestCents { get; init; }

    /// <summary>
    /// Dynamic per-receipt
    /// footer / marketing text loaded from the
    /// <c>saas_venue_photo_settings.prebill_legend</c> column the SaaS
    /// cloud admin Gallery Settings modal edits. <c>null</c> when the
    /// SaaS row hasn't seeded a custom value yet — the Core renderers
    /// substitute
    /// <see cref="PreBillFormat.DefaultLegend"/> ("Ahorra y manten el
    /// planeta limpio. / No se olvide de RECICLAR.") which enforces
    /// the venue-data-immunity rule (brand strings never live in
    /// versioned source code).
    /// </summary>
    public string? Legend { get; init; }
}
