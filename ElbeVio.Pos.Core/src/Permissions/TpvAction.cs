/*
 * Actions a TPV permission can cover, from viewing orders to managing TPV users, exchanged in JSON
 * under the snake_case name in each member's attribute.
 */
using System.Text.Json.Serialization;

namespace ElbeVio.Pos.Core.Permissions;

/// <summary>
/// With a string enum converter the attribute text, not the member name, is the wire value; without
/// one, members serialize as integers 0 to 12 in declaration order.
/// </summary>
public enum TpvAction
{
    [JsonStringEnumMemberName("view_orders")]
    ViewOrders,
    [JsonStringEnumMemberName("create_order")]
    CreateOrder,
    [JsonStringEnumMemberName("advance_order")]
    AdvanceOrder,
    [JsonStringEnumMemberName("cancel_order")]
    CancelOrder,
    [JsonStringEnumMemberName("refund_order")]
    RefundOrder,
    [JsonStringEnumMemberName("mark_paid")]
    MarkPaid,
    [JsonStringEnumMemberName("apply_discount")]
    ApplyDiscount,
    [JsonStringEnumMemberName("view_menu")]
    ViewMenu,
    [JsonStringEnumMemberName("open_session")]
    OpenSession,
    [JsonStringEnumMemberName("close_session")]
    CloseSession,
    [JsonStringEnumMemberName("view_reports")]
    ViewReports,
    [JsonStringEnumMemberName("manage_tpv_users")]
    ManageTpvUsers,
    [JsonStringEnumMemberName("print_ticket")]
    PrintTicket,
}
