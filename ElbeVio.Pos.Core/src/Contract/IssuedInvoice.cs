namespace ElbeVio.Pos.Core.Contract;

using System.Collections.Generic;

/// <summary>Factura emitida por una venta del POS, con su número correlativo AEAT.</summary>
public sealed record IssuedInvoice
{
    /// <summary>Id de la factura en el POS.</summary>
    public required string Id { get; init; }
    /// <summary>Número correlativo AEAT: "YYYY-NNNNNNNNNN-BBBB-PP" (P23).</summary>
    public required string Number { get; init; }
    /// <summary>Tipo AEAT: "F1" completa con destinatario o "F2" simplificada.</summary>
    public required string AeatType { get; init; }
    /// <summary>Momento de emisión, en UTC.</summary>
    public required System.DateTimeOffset IssuedAt { get; init; }
    /// <summary>Destinatario de la factura. Requerido para F1 y opcional (nombre null) para F2.</summary>
    public required IssuedInvoiceRecipient Recipient { get; init; }
    /// <summary>Total en céntimos.</summary>
    public long TotalCents { get; init; }
    /// <summary>Base imponible en céntimos.</summary>
    public long BaseCents { get; init; }
    /// <summary>Cuota de IVA en céntimos.</summary>
    public long TaxCents { get; init; }
    /// <summary>Desglose regulatorio por tipo impositivo (FacturaSIF: un bloc Desglose por tipo).</summary>
    public IReadOnlyList<SaleTaxBreakdownEntry> TaxBreakdown { get; init; } = System.Array.Empty<SaleTaxBreakdownEntry>();
    /// <summary>Facturas que esta rectificativa sustituye, en texto libre (FacturasRectificadas).</summary>
    public IReadOnlyList<string> Substitutes { get; init; } = System.Array.Empty<string>();
    /// <summary>Fecha real de la operación (FechaOperacion); null si coincide con la de emisión.</summary>
    public System.DateTimeOffset? OperationDate { get; init; }
}
