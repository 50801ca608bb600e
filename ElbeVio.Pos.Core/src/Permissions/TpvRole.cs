/*
 * The three TPV roles, exchanged in JSON as the uppercase tokens WAITER, CASHIER and MANAGER.
 */
using System.Text.Json.Serialization;

namespace ElbeVio.Pos.Core.Permissions;

public enum TpvRole
{
    [JsonStringEnumMemberName("WAITER")]
    Waiter,
    [JsonStringEnumMemberName("CASHIER")]
    Cashier,
    [JsonStringEnumMemberName("MANAGER")]
    Manager,
}
