/*
 * Checks a recorded sale in two passes and reports problems instead of throwing, except for a null
 * sale. The schema pass checks ids, text lengths, money magnitudes, tax-rate precision, invoice
 * numbering and the Verifactu fields. The coherence pass recomputes line totals, the document
 * total, the tax breakdown and payment sums against the stored figures. Every finding is a
 * CoherenceIssue with a dotted, zero-based path such as lines.2.quantity. Validate puts all schema
 * issues before all coherence issues. The coherence pass passes a Validation struct by ref; it
 * holds the shared issue list and the refund flag that fixes which sign every amount must have.
 */
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Numbering;
using ElbeVio.Pos.Core.Tax;
using ElbeVio.Pos.Core.Verifactu;

namespace ElbeVio.Pos.Core.Sales;

/// <summary>
/// Validation of a recorded sale: the JSON-Schema constraints that can be
/// checked locally plus the internal arithmetic of the block.
/// </summary>
public static partial class SaleValidator
{
    /// <summary>
    /// Every schema issue of <paramref name="sale"/> followed by every coherence issue.
    /// </summary>
    /// <param name="sale"><b>Venta a validar.</b></param>
    /// <returns>The schema issues and then the coherence issues of <paramref name="sale"/>.</returns>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="sale"/> is <see langword="null"/>.</exception>
    public static IReadOnlyList<CoherenceIssue> Validate(Sale sale)
    {
        // A null sale throws here, before any coherence check runs. Coherence checks run even when
        // schema checks fail, so one bad value can be reported by both passes.
        var issues = new List<CoherenceIssue>(SchemaIssues(sale));
        issues.AddRange(CoherenceIssues(sale));
        return issues;
    }

    // -------------------------------------------------------- schema issues

    /// <summary>
    /// The schema constraints of a sale that can be checked locally (ids,
    /// texts, ranges, formats), reported in the order the properties are
    /// visited. The arithmetic consistency is covered by <see cref="CoherenceIssues"/>.
    /// </summary>
    /// <param name="sale"><b>Venta a validar.</b></param>
    /// <returns>Every schema violation of <paramref name="sale"/>; empty when there is none.</returns>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="sale"/> is <see langword="null"/>.</exception>
    public static IReadOnlyList<CoherenceIssue> SchemaIssues(Sale sale)
    {
        ArgumentNullException.ThrowIfNull(sale);
        var issues = new List<CoherenceIssue>();

        Id("saleId", sale.SaleId, issues);
        if (sale.OriginalSaleId is not null)
        {
            Id("originalSaleId", sale.OriginalSaleId, issues);
        }

        Id("cashSessionId", sale.CashSessionId, issues);
        ServerId("tpvUserId", sale.TpvUserId, optional: false, issues);
        ServerId("tableId", sale.TableId, optional: true, issues);
        ServerId("serverOrderId", sale.ServerOrderId, optional: true, issues);
        // serverOrderVersion is optional; only a present value must be 1 to 64 characters long.
        if (sale.ServerOrderVersion is not null
            && (sale.ServerOrderVersion.Length < 1 || sale.ServerOrderVersion.Length > 64))
        {
            Schema("serverOrderVersion", "Version no valida", issues);
        }

        // The loop below still visits every line when this count check fails, so a list over the
        // limit also produces per-line issues.
        if (sale.Lines.Count is < 1 or > ContractLimits.MaxSaleLines)
        {
            Schema("lines", "De 1 a 500 lineas", issues);
        }

        for (var index = 0; index < sale.Lines.Count; index++)
        {
            var line = sale.Lines[index];
            Id($"lines.{index}.lineId", line.LineId, issues);
            ServerId($"lines.{index}.productId", line.ProductId, optional: true, issues);
            Text($"lines.{index}.name", line.Name, 200, issues);
            // The sign is not checked here, so a refund quantity such as -3 passes; only zero and
            // a magnitude above the limit are rejected. CoherenceIssues checks the sign.
            if (line.Quantity == 0 || Math.Abs(line.Quantity) > ContractLimits.MaxLineQuantity)
            {
                Schema($"lines.{index}.quantity", "La cantidad no puede ser 0 ni superar 10000", issues);
            }

            // The unit price is never negative, even on a refund. A refund carries its sign in
            // quantity, discount and total: unit 500, quantity -2 and discount 0 give a total of
            // -1000.
            if (line.UnitPriceCents is < 0 or > ContractLimits.MaxAbsCents)
            {
                Schema($"lines.{index}.unitPriceCents", "El precio unitario es positivo", issues);
            }

            if (line.Modifiers.Count > ContractLimits.MaxLineModifiers)
            {
                Schema($"lines.{index}.modifiers", "Demasiados modificadores", issues);
            }

            for (var modifierIndex = 0; modifierIndex < line.Modifiers.Count; modifierIndex++)
            {
                ServerId($"lines.{index}.modifiers.{modifierIndex}.modifierId", line.Modifiers[modifierIndex].ModifierId, optional: true, issues);
                Text($"lines.{index}.modifiers.{modifierIndex}.name", line.Modifiers[modifierIndex].Name, 200, issues);
                // Money checks only the magnitude, so a negative modifier price passes here.
                Money($"lines.{index}.modifiers.{modifierIndex}.priceCents", line.Modifiers[modifierIndex].PriceCents, issues);
            }

            TaxRate($"lines.{index}.taxRate", line.TaxRate, issues);
            Money($"lines.{index}.discountCents", line.DiscountCents, issues);
            Money($"lines.{index}.totalCents", line.TotalCents, issues);
            if (line.Notes is not null && line.Notes.Length > 500)
            {
                Schema($"lines.{index}.notes", "Notas de 500 caracteres como mucho", issues);
            }
        }

        // The whole customer block is optional, and so are its text fields. A present field is
        // measured after trimming.
        if (sale.Customer is { } customer)
        {
            ServerId("customer.customerId", customer.CustomerId, optional: true, issues);
            Optional("customer.name", customer.Name, 120, issues);
            Optional("customer.phone", customer.Phone, 40, issues);
            Optional("customer.address", customer.Address, 300, issues);
            Optional("customer.deliveryNotes", customer.DeliveryNotes, 500, issues);
        }

        // Only magnitudes are checked here; whether these amounts may be negative depends on the
        // sale kind and is checked in the coherence pass.
        Money("discountCents", sale.DiscountCents, issues);
        Money("tipCents", sale.TipCents, issues);
        Money("totalCents", sale.TotalCents, issues);
        if (sale.TaxBreakdown.Count > ContractLimits.MaxTaxBreakdownEntries)
        {
            Schema("taxBreakdown", "Demasiados tipos en el desglose", issues);
        }

        for (var index = 0; index < sale.TaxBreakdown.Count; index++)
        {
            TaxRate($"taxBreakdown.{index}.taxRate", sale.TaxBreakdown[index].TaxRate, issues);
            Money($"taxBreakdown.{index}.baseCents", sale.TaxBreakdown[index].BaseCents, issues);
            Money($"taxBreakdown.{index}.taxCents", sale.TaxBreakdown[index].TaxCents, issues);
        }

        if (sale.Payments.Count > ContractLimits.MaxPayments)
        {
            Schema("payments", "Demasiados pagos", issues);
        }

        for (var index = 0; index < sale.Payments.Count; index++)
        {
            var payment = sale.Payments[index];
            Id($"payments.{index}.paymentId", payment.PaymentId, issues);
            Money($"payments.{index}.amountCents", payment.AmountCents, issues);
            // A null tendered or change amount matches neither relational pattern, so a missing
            // value passes.
            if (payment.TenderedCents is < 0 or > ContractLimits.MaxAbsCents)
            {
                Schema($"payments.{index}.tenderedCents", "Entregado fuera de rango", issues);
            }

            if (payment.ChangeCents is < 0 or > ContractLimits.MaxAbsCents)
            {
                Schema($"payments.{index}.changeCents", "Cambio fuera de rango", issues);
            }
        }

        var invoice = sale.Invoice;
        // Only the format of the number is checked; it is not compared with Series, FiscalYear or
        // Sequence.
        if (InvoiceNumbering.Parse(invoice.Number) is null)
        {
            Schema("invoice.number", "Formato <serie>-<ano>-<6 cifras>", issues);
        }

        if (!InvoiceNumbering.IsValidSeries(invoice.Series))
        {
            Schema("invoice.series", "Serie no valida", issues);
        }

        if (invoice.FiscalYear is < 2000 or > 9999)
        {
            Schema("invoice.fiscalYear", "Ano fiscal no valido", issues);
        }

        if (invoice.Sequence is < 1 or > InvoiceNumbering.MaxSequence)
        {
            Schema("invoice.sequence", "Secuencia no valida", issues);
        }

        if (invoice.Recipient is { } recipient)
        {
            Text("invoice.recipient.name", recipient.Name, 120, issues);
            Text("invoice.recipient.nif", recipient.Nif, 20, issues);
            if (recipient.Address is not null && recipient.Address.Length > 300)
            {
                Schema("invoice.recipient.address", "Direccion de 300 caracteres como mucho", issues);
            }
        }

        if (invoice.Rectifies is { } rectifies)
        {
            Text("invoice.rectifies.number", rectifies.Number, 60, issues);
            if (rectifies.Reason is not null && rectifies.Reason.Length > 500)
            {
                Schema("invoice.rectifies.reason", "Motivo de 500 caracteres como mucho", issues);
            }
        }

        var verifactu = sale.Verifactu;
        Text("verifactu.installationNumber", verifactu.InstallationNumber, 100, issues);
        if (verifactu.ChainSequence < 1)
        {
            Schema("verifactu.chainSequence", "La cadena empieza en 1", issues);
        }

        // A null previous hash is accepted; a present one must meet the same format as the hash
        // itself.
        if (verifactu.PreviousHash is not null && !VerifactuHash.IsValidHashFormat(verifactu.PreviousHash))
        {
            Schema(
                "verifactu.previousHash",
                "Huella SHA-256 en hexadecimal mayusculas",
                issues);
        }

        if (!VerifactuHash.IsValidHashFormat(verifactu.Hash))
        {
            Schema(
                "verifactu.hash",
                "Huella SHA-256 en hexadecimal mayusculas",
                issues);
        }

        // This is a shape check only, so an impossible month or hour still passes.
        if (!IsVerifactuTimestamp(verifactu.GeneratedAtTz))
        {
            Schema(
                "verifactu.generatedAtTz",
                "Formato AAAA-MM-DDThh:mm:ss+hh:mm",
                issues);
        }

        // The comparison is ordinal, so "alta" in lower case is rejected.
        if (!string.Equals(verifactu.RecordType, "ALTA", StringComparison.Ordinal))
        {
            Schema("verifactu.recordType", "Solo registros ALTA", issues);
        }

        return issues;
    }

    // -------------------------------------------------------- coherence issues

    /// <summary>
    /// The arithmetic of the sale as <see cref="SaleCalculator"/> computes it: amounts signed by
    /// kind, line totals, the document total, the tax breakdown and the payments against the total.
    /// </summary>
    /// <param name="sale"><b>Venta a validar.</b></param>
    /// <returns>Every coherence problem of <paramref name="sale"/>; empty when there is none.</returns>
    public static IReadOnlyList<CoherenceIssue> CoherenceIssues(Sale sale)
    {
        ArgumentNullException.ThrowIfNull(sale);
        // The refund flag is set once from the sale kind and fixes the sign rule for every Signed
        // call below.
        var validation = new Validation { issues = [], isRefund = sale.Kind == SaleKind.Refund };

        long linesTotal = 0;
        for (var index = 0; index < sale.Lines.Count; index++)
        {
            var line = sale.Lines[index];
            Signed($"lines.{index}.quantity", line.Quantity, ref validation);
            Signed($"lines.{index}.discountCents", line.DiscountCents, ref validation);
            Signed($"lines.{index}.totalCents", line.TotalCents, ref validation);
            // Modifier prices add to each unit. For example, unit 250 plus modifiers 50 and 30
            // gives 330; quantity 2 and discount 60 give an expected total of 600.
            var unit = line.UnitPriceCents + line.Modifiers.Sum(m => m.PriceCents);
            if (unit * line.Quantity - line.DiscountCents != line.TotalCents)
            {
                Add($"lines.{index}.totalCents", "No cuadra con precio, cantidad y descuento", ref validation);
            }

            // The stated line total is summed, not the recomputed one, so a wrong line does not
            // also trigger the document-total issue.
            linesTotal += line.TotalCents;
        }

        Signed("discountCents", sale.DiscountCents, ref validation);
        Signed("tipCents", sale.TipCents, ref validation);
        Signed("totalCents", sale.TotalCents, ref validation);
        // For example, lines of 600 and 400 with discount 100 and tip 50 must total 950. For a
        // refund all of these are zero or negative, and the same formula holds.
        if (linesTotal - sale.DiscountCents + sale.TipCents != sale.TotalCents)
        {
            Add("totalCents", "No cuadra con las lineas, el descuento y la propina", ref validation);
        }

        // The breakdown must be the one the calculator gives for these lines and this discount.
        var expected = TaxBreakdown.Compute(
            sale.Lines.Select(l => new TaxLineInput(l.TotalCents, l.TaxRate)), Math.Abs(sale.DiscountCents)).Entries;
        // Sorting by rate makes the stored order irrelevant. The entries are then compared
        // position by position with the computed ones, which were given the discount as an
        // absolute value, so a refund and a sale with the same lines share one breakdown. A
        // missing or extra rate fails the count check.
        var actual = sale.TaxBreakdown.OrderBy(e => e.TaxRate).ToList();
        if (actual.Count != expected.Count || actual.Where((e, i) =>
                e.TaxRate != expected[i].TaxRate || e.BaseCents != expected[i].BaseCents || e.TaxCents != expected[i].TaxCents).Any())
        {
            Add("taxBreakdown", "El desglose de IVA no cuadra con las lineas", ref validation);
        }

        for (var index = 0; index < sale.Payments.Count; index++)
        {
            var payment = sale.Payments[index];
            Signed($"payments.{index}.amountCents", payment.AmountCents, ref validation);
            // This check runs only when both amounts are present. For example, 2000 tendered minus
            // 550 change must equal an amount of 1450.
            if (payment is { TenderedCents: { } tendered, ChangeCents: { } change } && tendered - change != payment.AmountCents)
            {
                Add($"payments.{index}.changeCents", "Entregado menos cambio no es el importe", ref validation);
            }
        }

        // The total includes the tip, so payments must cover it too. An empty payment list sums to
        // 0 and passes only for a zero total.
        if (sale.Payments.Sum(p => p.AmountCents) != sale.TotalCents)
        {
            Add("payments", "Los pagos no suman el total", ref validation);
        }

        return validation.issues;
    }

    /// <summary>
    /// Zero never has the wrong sign, so zero amounts pass for both sales and refunds.
    /// </summary>
    private static void Signed(string path, long amount, ref Validation validation)
    {
        if (HasWrongSign(amount, ref validation))
        {
            Add(path, validation.isRefund ? "Un abono no lleva importes positivos" : "Una venta no lleva importes negativos", ref validation);
        }
    }

    /// <summary>
    /// Checks that <paramref name="value"/> has the fixed shape
    /// <c>AAAA-MM-DDThh:mm:ss+hh:mm</c>: a digit in every digit position,
    /// <c>+</c> or <c>-</c> before the offset and the literal separators
    /// elsewhere. <c>Z</c> is not accepted; date and time ranges are not checked.
    /// </summary>
    /// <param name="value">Value to validate.</param>
    /// <returns><see langword="true"/> if <paramref name="value"/> has the expected shape.</returns>
    public static bool IsVerifactuTimestamp(string value)
    {
        // A fixed 25-character length and a shape fixed per position.
        const string Shape = "dddd-dd-ddTdd:dd:dd+dd:dd";
        // Null is rejected here even though the parameter is declared non-nullable. A value ending
        // in Z, such as a 20-character UTC stamp, fails the length test before any position is
        // checked.
        if (value is null || value.Length != Shape.Length)
        {
            return false;
        }

        for (var index = 0; index < Shape.Length; index++)
        {
            var character = value[index];
            // The '+' slot in Shape accepts either sign, so negative offsets pass. Every other
            // non-'d' character must match exactly.
            var matches = Shape[index] switch
            {
                'd' => character is >= '0' and <= '9',
                '+' => character is '+' or '-',
                _ => character == Shape[index],
            };
            if (!matches)
            {
                return false;
            }
        }

        return true;
    }

    private static void Schema(string path, string message, List<CoherenceIssue> issues) =>
        issues.Add(new CoherenceIssue(path, message));

    /// <summary>
    /// For a refund, any positive amount is wrong; for a sale, any negative amount is wrong.
    /// </summary>
    private static bool HasWrongSign(long amount, ref Validation validation) =>
        validation.isRefund ? amount > 0 : amount < 0;

    private static void Add(string path, string message, ref Validation validation) =>
        validation.issues.Add(new CoherenceIssue(path, message));

    private static void Id(string path, string value, List<CoherenceIssue> issues)
    {
        if (!PosIds.IsValid(value))
        {
            Schema(path, "Debe ser un UUID en minusculas", issues);
        }
    }

    private static void ServerId(string path, string? value, bool optional, List<CoherenceIssue> issues)
    {
        // Null passes only when optional. An empty string fails even for an optional id, because a
        // present value must be 1 to 64 characters long.
        if ((value is null && !optional) || value is { Length: < 1 or > 64 })
        {
            Schema(path, "Id del servidor no valido", issues);
        }
    }

    private static void Text(string path, string value, int max, List<CoherenceIssue> issues)
    {
        // The length is taken after JsMath.Trim, so a text made only of whitespace counts as empty
        // and fails the minimum of 1.
        var trimmed = JsMath.Trim(value);
        if (trimmed.Length is < 1 || trimmed.Length > max)
        {
            Schema(path, $"Texto obligatorio de 1 a {max} caracteres", issues);
        }
    }

    private static void Optional(string path, string? value, int max, List<CoherenceIssue> issues)
    {
        if (value is not null && JsMath.Trim(value).Length > max)
        {
            Schema(path, $"Texto de {max} caracteres como mucho", issues);
        }
    }

    private static void Money(string path, long value, List<CoherenceIssue> issues)
    {
        if (Math.Abs(value) > ContractLimits.MaxAbsCents)
        {
            Schema(path, "Importe fuera de rango", issues);
        }
    }

    private static void TaxRate(string path, double value, List<CoherenceIssue> issues)
    {
        // Scaling by 100 turns two allowed decimals into a whole number: 21 gives 2100 and 10.5
        // gives 1050, both accepted, while 10.555 gives 1055.5 and is rejected. The 1e-9 tolerance
        // absorbs binary rounding such as 0.07 * 100 = 7.000000000000001. The IsFinite test
        // catches NaN, for which the range comparisons would all be false.
        var basisPoints = value * 100;
        if (!double.IsFinite(value) || value is < 0 or > 100
            || Math.Abs(basisPoints - JsMath.Round(basisPoints)) >= 1e-9)
        {
            Schema(path, "Tipo de IVA no valido (0-100, maximo dos decimales)", issues);
        }
    }

    /// <summary>
    /// Invariant decimal text of an integer amount.
    /// </summary>
    /// <param name="value">Entero a serializar.</param>
    /// <returns>Decimal representation of <paramref name="value"/>.</returns>
    internal static string WireInt(long value) => value.ToString(System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// The struct is passed by ref so that Signed and Add share the refund flag set once in
    /// CoherenceIssues. Issues are added to the one shared list.
    /// </summary>
    private struct Validation
    {
        public List<CoherenceIssue> issues;

        public bool isRefund;
    }
}
