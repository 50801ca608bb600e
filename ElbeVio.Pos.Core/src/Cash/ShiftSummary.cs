using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Core.Cash;


/// <summary>Resumen del turno: el informe de cierre (<see cref="Contract.ZReport"/>) más las ventas brutas, el ticket medio, los tickets por tipo de pedido, por usuario, el top de productos y la evolución por horas.</summary>
public sealed record ShiftSummary
{
    /// <summary>Informe de cierre del turno.</summary>
    public required Contract.ZReport ZReport { get; init; }

    /// <summary>Total neto del turno en céntimos, devoluciones incluidas (espejo de <c>ZReport.TotalSalesCents</c>).</summary>
    public long SalesCents => ZReport.TotalSalesCents ?? 0L;

    /// <summary>Suma en céntimos de los tickets que no son devolución.</summary>
    public required long GrossSalesCents { get; init; }

    /// <summary>Número de tickets que no son devolución (espejo de <c>ZReport.SalesCount</c>).</summary>
    public int TicketCount => ZReport.SalesCount ?? 0;

    /// <summary>Media de los tickets que no son devolución en céntimos (<c>0</c> si no hay ninguno).</summary>
    public required long AverageTicketCents { get; init; }

    /// <summary>Número de devoluciones del turno (espejo de <c>ZReport.RefundCount</c>).</summary>
    public int RefundCount => ZReport.RefundCount ?? 0;

    /// <summary>Total de las devoluciones del turno en céntimos, con su signo (espejo de <c>ZReport.RefundsCents</c>).</summary>
    public long RefundsCents => ZReport.RefundsCents ?? 0L;

    /// <summary>Suma de los descuentos de ticket y de línea del turno (espejo de <c>ZReport.DiscountsCents</c>).</summary>
    public long DiscountsCents => ZReport.DiscountsCents ?? 0L;

    /// <summary>Propinas del turno en céntimos (espejo de <c>ZReport.TipsCents</c>).</summary>
    public long TipsCents => ZReport.TipsCents ?? 0L;

    /// <summary>Parte en efectivo del turno en céntimos (espejo de <c>ZReport.CashCents</c>).</summary>
    public long CashCents => ZReport.CashCents ?? 0L;

    /// <summary>Parte en tarjeta del turno en céntimos (espejo de <c>ZReport.CardCents</c>).</summary>
    public long CardCents => ZReport.CardCents ?? 0L;

    /// <summary>Parte con otro medio del turno en céntimos (espejo de <c>ZReport.OtherCents</c>).</summary>
    public long OtherCents => ZReport.OtherCents ?? 0L;

    /// <summary>Tickets por tipo de pedido en el orden fijo Mostrador / Mesas / Para llevar / A domicilio (siempre las cuatro filas).</summary>
    public required IReadOnlyList<ShiftBucket> ByType { get; init; }

    /// <summary>Desglose por usuario del TPV, ordenado por ventas descendentes y usuario ascendente.</summary>
    public required IReadOnlyList<ShiftUserTotals> ByUser { get; init; }

    /// <summary>Top de productos del turno: máximo diez filas con cantidad positiva, ordenadas por cantidad descendente, importe descendente y nombre ascendente; la clave es <c>productId</c> o <c>name:NOMBRE</c> si la línea no lo tiene.</summary>
    public required IReadOnlyList<ShiftProduct> TopProducts { get; init; }

    /// <summary>Evolución por horas, desde la primera hasta la última hora con ventas (las horas vacías salen a cero), hasta <see cref="ShiftSummaryCalculator.MaxHours"/> escalones.</summary>
    public required IReadOnlyList<ShiftBucket> ByHour { get; init; }
}

/// <summary>Cálculo del resumen del turno a partir de sus ventas y movimientos de caja.</summary>
public static class ShiftSummaryCalculator
{
    /// <summary>Los cuatro tipos de pedido en el orden fijo de presentación, con su prefijo y su etiqueta.</summary>
    private static readonly (Contract.SaleOrderType OrderType, string Prefix, string Label)[] Types =
        [
            (Contract.SaleOrderType.Counter, "COUNTER", "Mostrador"),
            (Contract.SaleOrderType.Table, "TABLE", "Mesas"),
            (Contract.SaleOrderType.Takeaway, "TAKEAWAY", "Para llevar"),
            (Contract.SaleOrderType.Delivery, "DELIVERY", "A domicilio")
        ];

    /// <summary>Máximo de productos en el top del turno.</summary>
    public const int TopProductsMax = 10;

    /// <summary>Máximo de escalones de la evolución por horas.</summary>
    public const int MaxHours = 48;

    /// <summary>Calcula el resumen del turno a partir del importe inicial de caja, las ventas y los movimientos de caja del turno.</summary>
    public static ShiftSummary Compute(long openingCents, IEnumerable<Contract.Sale> sales, IEnumerable<Contract.CashMovement> movements)
    {
        // Only sales is checked here; a null movements is left for ZReportCalculator.Compute to
        // reject.
        ArgumentNullException.ThrowIfNull(sales);

        // Ordering by chain sequence makes the per-user and per-product accumulation deterministic
        // and matches the order the report uses for its first and last invoice numbers.
        List<Contract.Sale> ordered = sales.OrderBy(static s => s.Verifactu.ChainSequence).ToList();
        // The report re-sorts the same sales itself, so passing the already ordered list costs a
        // second sort but gives the same result.
        Contract.ZReport report = ZReportCalculator.Compute(openingCents, ordered, movements);

        long grossSales = 0L;
        // All four order types are seeded at zero so ByType can index every type directly and
        // always yields four rows, even for an empty shift.
        Dictionary<Contract.SaleOrderType, (int Tickets, long Cents)> byType = Types.ToDictionary(static t => t.OrderType, static _ => (0, 0L));
        Dictionary<string, ShiftUserTotals> byUser = new(StringComparer.Ordinal);
        // A sorted dictionary keeps the hours in ascending order, so First and Last below give the
        // start and end of the range without another sort.
        SortedDictionary<DateTime, (int Tickets, long Cents)> byHour = [];
        Dictionary<string, (string Name, int Quantity, long Cents)> byProduct = new(StringComparer.Ordinal);

        foreach (Contract.Sale sale in ordered)
        {
            // A sale counts as a refund when its ticket total is negative; refunds add to the user
            // and hour totals but never to gross sales or to ByType.
            SaleAmounts amounts = ZReportCalculator.Classify(sale);
            if (!amounts.IsRefund)
            {
                // Gross sales only include non-refund tickets, so they differ from the report
                // total, which is net of refunds. Example: 5000 sold and −1200 refunded give 5000
                // gross and 3800 net.
                grossSales += amounts.TotalCents;
                (int tickets, long cents) = byType.GetValueOrDefault(sale.OrderType);
                byType[sale.OrderType] = (tickets + 1, cents + amounts.TotalCents);
            }

            // A user seen for the first time starts at zero; user ids are compared ordinally, so
            // ids differing only in case are kept apart.
            ShiftUserTotals user = byUser.GetValueOrDefault(sale.TpvUserId) ?? new ShiftUserTotals(sale.TpvUserId, 0, 0, 0L, 0L, 0L);
            // The refund amounts stay in the user's payment totals with their negative sign, so a
            // user's sales are net while TicketCount counts only non-refund tickets.
            byUser[sale.TpvUserId] = user with
            {
                TicketCount = user.TicketCount + (amounts.IsRefund ? 0 : 1),
                RefundCount = user.RefundCount + (amounts.IsRefund ? 1 : 0),
                CashCents = user.CashCents + amounts.CashCents,
                CardCents = user.CardCents + amounts.CardCents,
                OtherCents = user.OtherCents + amounts.OtherCents
            };

            // Escalón por hora de reloj de la venta (la hora con su propio desplazamiento).
            DateTime emitted = sale.IssuedAt.DateTime;
            // The hour is built from the local clock time in the sale's own offset, so sales from
            // different offsets share a bucket whenever their local hours match.
            DateTime hour = new(emitted.Year, emitted.Month, emitted.Day, emitted.Hour, 0, 0, DateTimeKind.Unspecified);
            (int bucketTickets, long bucketCents) = byHour.GetValueOrDefault(hour);
            // The hour bucket adds refunds to its amount but not to its ticket count, so an hour
            // can show a negative amount with zero tickets.
            byHour[hour] = (bucketTickets + (amounts.IsRefund ? 0 : 1), bucketCents + amounts.TotalCents);

            foreach (Contract.SaleLine line in sale.Lines)
            {
                // Lines without a product id are grouped by their trimmed, upper-cased name, so
                // "cafe " and "Cafe" end up in one row.
                string key = line.ProductId ?? "name:" + line.Name.Trim().ToUpperInvariant();
                (string? name, int quantity, long cents) = byProduct.GetValueOrDefault(key);
                // The first name seen for a key is kept, and the refund lines' negative quantities
                // offset the sold quantities.
                byProduct[key] = (name ?? line.Name, quantity + line.Quantity, cents + line.TotalCents);
            }
        }

        List<ShiftBucket> byHourList = [];
        if (byHour.Count > 0)
        {
            // Franja continua de la primera a la última hora con ventas; las horas sin ventas salen a cero.
            DateTime lastHour = byHour.Keys.Last();
            // Hours with no sales between the first and last active hour are filled in as zero
            // rows. The list is capped at MaxHours, so a range of more than 48 hours loses its
            // later hours.
            for (DateTime current = byHour.Keys.First(); current <= lastHour && byHourList.Count < MaxHours; current = current.AddHours(1d))
            {
                (int slotTickets, long slotCents) = byHour.GetValueOrDefault(current);
                // The invariant culture keeps the key and the label free of locale-specific digits
                // and calendars.
                byHourList.Add(new ShiftBucket(current.ToString("yyyy-MM-ddTHH", System.Globalization.CultureInfo.InvariantCulture), current.ToString("HH", System.Globalization.CultureInfo.InvariantCulture) + ":00", slotTickets, slotCents));
            }
        }

        // Dividing by the report's non-refund count, not by all sales, keeps refunds from lowering
        // the average ticket.
        int salesCount = report.SalesCount ?? 0;
        return new ShiftSummary
        {
            ZReport = report,
            GrossSalesCents = grossSales,
            AverageTicketCents = salesCount > 0 ? JsMath.RoundToLong((double)grossSales / salesCount) : 0L,
            ByType = Types.Select(t => new ShiftBucket(t.Prefix, t.Label, byType[t.OrderType].Tickets, byType[t.OrderType].Cents)).ToList(),
            ByUser = byUser.Values.OrderByDescending(static u => u.SalesCents).ThenBy(static u => u.TpvUserId, StringComparer.Ordinal).ToList(),
            TopProducts = byProduct
                .Where(static kv => kv.Value.Quantity > 0)
                .OrderByDescending(static kv => kv.Value.Quantity)
                .ThenByDescending(static kv => kv.Value.Cents)
                .ThenBy(static kv => kv.Value.Name, StringComparer.Ordinal)
                .Take(TopProductsMax)
                .Select(static kv => new ShiftProduct(kv.Key, kv.Value.Name, kv.Value.Quantity, kv.Value.Cents))
                .ToList(),
            ByHour = byHourList
        };
    }
}
