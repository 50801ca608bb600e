using System;
using System.Collections.Generic;
using System.Linq;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Numbering;
using ElbeVio.Pos.Core.Verifactu;

namespace ElbeVio.Pos.Core.Sales;

/// <summary>
/// Ensambla la <see cref="Sale"/> canónica desde un borrador y la posición provisional del emisor. Todos los
/// importes salen de <see cref="SaleCalculator"/>: el builder no calcula.
/// </summary>
public static class SaleBuilder
{
    /// <summary>Tipo F/R efectivo: el declarado, o F1/F2/R1/R5 según haya destinatario.</summary>
    public static InvoiceType ResolveInvoiceType(SaleDraft draft)
    {
        ArgumentNullException.ThrowIfNull(draft);

        if (draft.InvoiceType.HasValue)
        {
            return draft.InvoiceType.Value;
        }

        bool hasRecipient = draft.Recipient is not null;
        // When no type is declared, a recipient selects the full invoice (F1/R1) and its absence
        // the simplified one (F2/R5).
        return draft.Kind == SaleKind.Refund
            ? (hasRecipient ? InvoiceType.R1 : InvoiceType.R5)
            : (hasRecipient ? InvoiceType.F1 : InvoiceType.F2);
    }

    /// <summary>Serie efectiva de la venta: la del tipo de factura y la del terminal.</summary>
    public static string ResolveSeries(SaleDraft draft, TerminalIdentity terminal)
    {
        ArgumentNullException.ThrowIfNull(terminal);
        return InvoiceNumbering.SeriesFor(ResolveInvoiceType(draft), terminal.EffectiveSeries);
    }

    /// <summary>
    /// Construye la venta firmable. La posición (<paramref name="position"/>) la aporta el llamador.
    /// </summary>
    public static Sale Build(SaleDraft draft, TerminalIdentity terminal, SaleIssuePosition position, string? cashSessionId)
    {
        ArgumentNullException.ThrowIfNull(draft);
        ArgumentNullException.ThrowIfNull(terminal);
        ArgumentNullException.ThrowIfNull(position);

        SaleTotals totals = SaleCalculator.Calculate(draft);
        int sign = SaleCalculator.SignOf(draft.Kind);
        bool isRefund = draft.Kind == SaleKind.Refund;

        InvoiceType type = ResolveInvoiceType(draft);
        string series = InvoiceNumbering.SeriesFor(type, terminal.EffectiveSeries);
        // The time is truncated to whole seconds before anything else, so the invoice time, the
        // fiscal year, the hash date and GeneratedAtTz all come from the same instant.
        DateTimeOffset issuedAt = PosTime.TruncateToSeconds(position.IssuedAt);
        // The fiscal year comes from the issue year, so the sequence in the number belongs to that
        // year's series.
        int fiscalYear = issuedAt.Year;
        string number = InvoiceNumbering.Format(series, fiscalYear, position.InvoiceSequence);

        string generatedAtTz = VerifactuFormat.FormatFechaHoraHuso(issuedAt);

        var lines = totals.Lines.Select(l => new SaleLine
        {
            LineId = l.Draft.LineId ?? PosIds.New(),
            ProductId = l.Draft.ProductId,
            Name = JsMath.Trim(l.Draft.Name),
            Quantity = l.Quantity,
            UnitPriceCents = l.Draft.UnitPriceCents,
            Modifiers = l.Draft.Modifiers
                .Select(m => new SaleLineModifier { ModifierId = m.ModifierId, Name = JsMath.Trim(m.Name), PriceCents = m.PriceCents })
                .ToList(),
            TaxRate = l.Draft.TaxRate,
            DiscountCents = l.DiscountCents,
            TotalCents = l.TotalCents,
            Notes = string.IsNullOrWhiteSpace(l.Draft.Notes) ? null : l.Draft.Notes,
        }).ToList();

        // Refund payments carry the sale's sign, so a refund's cash is negative in the Z report.
        // Change is only given on cash handed over above the amount.
        var payments = draft.Payments.Select(p => new SalePayment
        {
            PaymentId = p.PaymentId ?? PosIds.New(),
            Method = p.Method,
            AmountCents = sign * Math.Abs(p.AmountCents),
            TenderedCents = isRefund ? null : p.TenderedCents,
            ChangeCents = !isRefund && p.TenderedCents > Math.Abs(p.AmountCents) ? p.TenderedCents - Math.Abs(p.AmountCents) : null,
        }).ToList();

        var breakdown = totals.Breakdown.Entries.Select(e => new SaleTaxBreakdownEntry
        {
            TaxRate = e.TaxRate,
            BaseCents = e.BaseCents,
            TaxCents = e.TaxCents,
        }).ToList();

        var invoice = new SaleInvoice
        {
            Number = number,
            Series = series,
            FiscalYear = fiscalYear,
            Sequence = position.InvoiceSequence,
            Type = type,
            IssuedAt = issuedAt,
            Recipient = draft.Recipient,
            Rectifies = draft.Rectifies,
        };

        // The hash chains to the previous record. A missing previous hash is hashed as an empty
        // string, and ComputeHash must use the same fields and the same substitution to verify the
        // chain.
        string hash = VerifactuHash.ComputeAltaHash(new AltaHashFields(
            IDEmisorFactura: terminal.IssuerNifForHash,
            NumSerieFactura: number,
            FechaExpedicionFactura: VerifactuFormat.FormatFechaAeat(issuedAt),
            TipoFactura: type.ToString(),
            CuotaTotal: VerifactuFormat.FormatAmount(totals.TaxCents),
            ImporteTotal: VerifactuFormat.FormatAmount(totals.RecordAmountCents),
            Huella: position.PreviousHash ?? string.Empty,
            FechaHoraHusoGenRegistro: generatedAtTz));

        var verifactu = new SaleVerifactu
        {
            InstallationNumber = terminal.InstallationNumber,
            ChainSequence = position.ChainSequence,
            PreviousHash = position.PreviousHash,
            Hash = hash,
            GeneratedAtTz = generatedAtTz,
        };

        var sale = new Sale
        {
            SaleId = draft.SaleId ?? PosIds.New(),
            Kind = draft.Kind,
            OriginalSaleId = draft.OriginalSaleId,
            IssuedAt = issuedAt,
            TpvUserId = draft.TpvUserId,
            CashSessionId = cashSessionId,
            OrderType = draft.OrderType,
            TableId = draft.TableId,
            ServerOrderId = draft.ServerOrderId,
            ServerOrderVersion = draft.ServerOrderVersion,
            Lines = lines,
            DiscountCents = totals.DiscountCents,
            TipCents = totals.TipCents,
            TotalCents = totals.TotalCents,
            TaxBreakdown = breakdown,
            Payments = payments,
            Invoice = invoice,
            Verifactu = verifactu,
            Kitchen = new SaleKitchen { Send = draft.SendToKitchen },
            Customer = draft.Customer,
        };

        // Red de seguridad: lo recién construido tiene que pasar la MISMA validación que cualquier venta recibida.
        IReadOnlyList<CoherenceIssue> issues = SaleValidator.Validate(sale);
        if (issues.Count > 0)
        {
            throw new SaleValidationException(issues);
        }

        return sale;
    }

    /// <summary>
    /// Recalcula el hash de la venta desde sus datos (para verificar la cadena).
    /// El NIF del emisor no viaja en la venta: lo da el llamador.
    /// </summary>
    public static string ComputeHash(Sale sale, string issuerCif)
    {
        ArgumentNullException.ThrowIfNull(sale);
        // The total is recomputed as TotalCents minus TipCents, the amount recorded without the
        // tip, to match RecordAmountCents in Build. The tax is recomputed as the sum of the
        // breakdown; if the stored data differed, the hash would not match.
        return VerifactuHash.ComputeAltaHash(new AltaHashFields(
            IDEmisorFactura: VerifactuFormat.NormalizeNif(issuerCif) ?? string.Empty,
            NumSerieFactura: sale.Invoice.Number,
            FechaExpedicionFactura: VerifactuFormat.FormatFechaAeat(sale.Invoice.IssuedAt),
            TipoFactura: sale.Invoice.Type.ToString(),
            CuotaTotal: VerifactuFormat.FormatAmount(sale.TaxBreakdown.Sum(e => e.TaxCents)),
            ImporteTotal: VerifactuFormat.FormatAmount(sale.TotalCents - sale.TipCents),
            Huella: sale.Verifactu.PreviousHash ?? string.Empty,
            FechaHoraHusoGenRegistro: sale.Verifactu.GeneratedAtTz));
    }
}
