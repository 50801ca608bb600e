/*
 * Direction of a cash movement, exchanged in JSON as the uppercase tokens IN and OUT.
 */
using System.Text.Json.Serialization;

namespace ElbeVio.Pos.Core.Contract;

public enum CashMovementDirection
{
    [JsonStringEnumMemberName("IN")]
    In,
    [JsonStringEnumMemberName("OUT")]
    Out,
}
