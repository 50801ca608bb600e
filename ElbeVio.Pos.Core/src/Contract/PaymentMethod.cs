/*
 * Payment method of a sale, exchanged in JSON as the uppercase tokens CASH, CARD and OTHER.
 */
using System.Text.Json.Serialization;

namespace ElbeVio.Pos.Core.Contract;

public enum PaymentMethod
{
    [JsonStringEnumMemberName("CASH")]
    Cash,
    [JsonStringEnumMemberName("CARD")]
    Card,
    [JsonStringEnumMemberName("OTHER")]
    Other,
}
