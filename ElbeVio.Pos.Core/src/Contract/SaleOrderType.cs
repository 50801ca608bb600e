using System.Text.Json.Serialization;

namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Order type carried in the <c>orderType</c> field of a sale (distinct from the
/// reading route/flow used for the sale's origin — see Spec/API-Contract.md §6).
/// </summary>
public enum SaleOrderType
{
    /// <summary>
    /// Only these four values are valid orderType; wider channel values live in OrderChannels.
    /// </summary>
    [JsonStringEnumMemberName("COUNTER")]
    Counter,
    [JsonStringEnumMemberName("TABLE")]
    Table,
    [JsonStringEnumMemberName("TAKEAWAY")]
    Takeaway,
    [JsonStringEnumMemberName("DELIVERY")]
    Delivery,
}
