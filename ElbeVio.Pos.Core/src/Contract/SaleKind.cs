using System.Text.Json.Serialization;

namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Kind of a sale document: a normal SALE or a stand-alone forced REFUND.
/// </summary>
public enum SaleKind
{
    /// <summary>
    /// Serialized as SALE or REFUND; a REFUND can stand alone.
    /// </summary>
    [JsonStringEnumMemberName("SALE")]
    Sale,
    [JsonStringEnumMemberName("REFUND")]
    Refund,
}
