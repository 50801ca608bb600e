using System.Text.Json;
using System.Text.Json.Serialization;

namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Informe de cierre (Z) o arqueo (X) de una sesión de caja, como lo calcula
/// <see cref="Cash.ZReportCalculator"/>. Los campos que el servidor añada se guardan en <see cref="Extra"/>.
/// </summary>
public sealed record ZReport
{
    public int? SalesCount { get; init; }
    public int? RefundCount { get; init; }
    public long? TotalSalesCents { get; init; }
    public long? CashCents { get; init; }
    public long? CardCents { get; init; }
    public long? OtherCents { get; init; }
    public long? RefundsCents { get; init; }
    public long? TipsCents { get; init; }
    public long? DiscountsCents { get; init; }
    public long? MovementsInCents { get; init; }
    public long? MovementsOutCents { get; init; }
    public long? OpeningCashCents { get; init; }
    public long? ExpectedCashCents { get; init; }
    public string? FirstInvoiceNumber { get; init; }
    public string? LastInvoiceNumber { get; init; }
    public IReadOnlyList<SaleTaxBreakdownEntry>? TaxBreakdown { get; init; }

    [JsonExtensionData]
    public Dictionary<string, JsonElement>? Extra { get; set; }
}
