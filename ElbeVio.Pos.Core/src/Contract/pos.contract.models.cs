using System.Text.Json.Serialization;

namespace ElbeVio.Pos.Core.Contract;

public sealed record SaleLineModifier
{
    /// <summary>
    /// Referencia al maestro de modificadores. null en líneas no catalogadas
    /// y solo de salida.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public string? ModifierId { get; init; }

    public required string Name { get; init; }

    public required long PriceCents { get; init; }
}

public sealed record SaleLine
{
    public required string LineId { get; init; }

    /// <summary>
    /// Referencia al catálogo. null en ad-hoc y solo de salida.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public string? ProductId { get; init; }

    public required string Name { get; init; }

    public required int Quantity { get; init; }

    public required long UnitPriceCents { get; init; }

    public IReadOnlyList<SaleLineModifier> Modifiers { get; init; } = Array.Empty<SaleLineModifier>();

    /// <summary>
    /// Rate values are not limited by the contract; breakdown entries group by the same TaxRate
    /// field.
    /// </summary>
    public required double TaxRate { get; init; }

    /// <summary>Siempre ≥ 0. Los descuentos *nunca* llevan signo negativo.</summary>
    public long DiscountCents { get; init; }

    /// <summary>Neto de la línea.</summary>
    public required long TotalCents { get; init; }

    public string? Notes { get; init; }
}

public sealed record SaleTaxBreakdownEntry
{
    public required double TaxRate { get; init; }

    public required long BaseCents { get; init; }

    public required long TaxCents { get; init; }
}

public sealed record SalePayment
{
    public required string PaymentId { get; init; }

    public required PaymentMethod Method { get; init; }

    public required long AmountCents { get; init; }

    /// <summary>
    /// Solo efectivo con cambio. TenderedCents − ChangeCents == AmountCents.
    /// </summary>
    public long? TenderedCents { get; init; }

    public long? ChangeCents { get; init; }
}

public sealed record InvoiceRecipient
{
    public required string Name { get; init; }

    public required string Nif { get; init; }

    public string? Address { get; init; }
}

public sealed record InvoiceRectifies
{
    /// <summary>Número de la factura *completa* anterior, no de esta simplificada.</summary>
    public required string Number { get; init; }

    public required DateTimeOffset IssuedAt { get; init; }

    public string? Reason { get; init; }
}
