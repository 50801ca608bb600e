namespace ElbeVio.Pos.Core.Permissions;

/// <summary>
/// Role to action mapping for the local PIN screens. This is UI guidance only; the
/// server authorizes every mutating request from its own signed token.
/// </summary>
public static class TpvPermissions
{
    private static readonly TpvAction[] Waiter =
    [
        TpvAction.ViewOrders,
        TpvAction.CreateOrder,
        TpvAction.AdvanceOrder,
        TpvAction.MarkPaid,
        TpvAction.ViewMenu,
        TpvAction.PrintTicket,
    ];

    private static readonly TpvAction[] Cashier =
    [
        TpvAction.ViewOrders,
        TpvAction.CreateOrder,
        TpvAction.AdvanceOrder,
        TpvAction.MarkPaid,
        TpvAction.ApplyDiscount,
        TpvAction.ViewMenu,
        TpvAction.OpenSession,
        TpvAction.CloseSession,
        TpvAction.PrintTicket,
    ];

    private static readonly TpvAction[] Manager =
    [
        TpvAction.ViewOrders,
        TpvAction.CreateOrder,
        TpvAction.AdvanceOrder,
        TpvAction.CancelOrder,
        TpvAction.RefundOrder,
        TpvAction.MarkPaid,
        TpvAction.ApplyDiscount,
        TpvAction.ViewMenu,
        TpvAction.OpenSession,
        TpvAction.CloseSession,
        TpvAction.ViewReports,
        TpvAction.ManageTpvUsers,
        TpvAction.PrintTicket,
    ];

    /// <summary>True when the default action set of <paramref name="role"/> includes <paramref name="action"/>.</summary>
    /// <param name="role">Role of the TPV user.</param>
    /// <param name="action">Action to check.</param>
    /// <returns><see langword="true"/> if the role may perform the action.</returns>
    public static bool Can(TpvRole role, TpvAction action) => For(role).Contains(action);

    /// <summary>Default action set of each role; empty for an unknown role.</summary>
    public static IReadOnlyList<TpvAction> For(TpvRole role) => role switch
    {
        TpvRole.Waiter => Waiter,
        TpvRole.Cashier => Cashier,
        TpvRole.Manager => Manager,
        _ => [],
    };

    /// <summary>
    /// True when an authenticated TPV user's server-issued permissions include the action.
    /// Role constants are not a substitute for this check after PIN login.
    /// </summary>
    public static bool Can(IEnumerable<string> serverPermissions, TpvAction action)
    {
        ArgumentNullException.ThrowIfNull(serverPermissions);
        var wire = ToWire(action);
        // Matching is ordinal on the wire name, so a permission in another letter case is not
        // recognized.
        return serverPermissions.Any(p => string.Equals(p, wire, StringComparison.Ordinal));
    }

    /// <summary>
    /// The server-owned minimum role for an action. This is only for disabled
    /// controls and error guidance; the server rechecks permissions and role.
    /// </summary>
    public static TpvRole RequiredRoleFor(TpvAction action) => action switch
    {
        TpvAction.CancelOrder or TpvAction.RefundOrder or TpvAction.ViewReports or TpvAction.ManageTpvUsers => TpvRole.Manager,
        TpvAction.ApplyDiscount or TpvAction.OpenSession or TpvAction.CloseSession => TpvRole.Cashier,
        _ => TpvRole.Waiter,
    };

    /// <summary>Reverse lookup indexed by the server-stable action names.</summary>
    private static readonly Dictionary<string, TpvAction> ByWire =
        Enum.GetValues<TpvAction>().ToDictionary(ToWire, a => a, StringComparer.Ordinal);

    /// <summary>Returns the server-stable wire name of the action.</summary>
    /// <param name="action">Action to convert.</param>
    /// <returns>The wire name of <paramref name="action"/>.</returns>
    /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="action"/> has an undefined value.</exception>
    public static string ToWire(TpvAction action) => action switch
    {
        TpvAction.ViewOrders => "view_orders",
        TpvAction.CreateOrder => "create_order",
        TpvAction.AdvanceOrder => "advance_order",
        TpvAction.CancelOrder => "cancel_order",
        TpvAction.RefundOrder => "refund_order",
        TpvAction.MarkPaid => "mark_paid",
        TpvAction.ApplyDiscount => "apply_discount",
        TpvAction.ViewMenu => "view_menu",
        TpvAction.OpenSession => "open_session",
        TpvAction.CloseSession => "close_session",
        TpvAction.ViewReports => "view_reports",
        TpvAction.ManageTpvUsers => "manage_tpv_users",
        TpvAction.PrintTicket => "print_ticket",
        _ => throw new ArgumentOutOfRangeException(nameof(action), action, null),
    };

    /// <summary>Returns the role in wire form.</summary>
    /// <param name="role">Role of the TPV user.</param>
    /// <returns>The wire name of <paramref name="role"/>.</returns>
    /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="role"/> has an undefined value.</exception>
    public static string ToWire(TpvRole role) => role switch
    {
        TpvRole.Waiter => "WAITER",
        TpvRole.Cashier => "CASHIER",
        TpvRole.Manager => "MANAGER",
        _ => throw new ArgumentOutOfRangeException(nameof(role), role, null),
    };

    /// <summary>True only when the wire action is known; otherwise <paramref name="action"/> is undefined.</summary>
    /// <param name="value">Wire name to parse.</param>
    /// <param name="action">The parsed action.</param>
    /// <returns><see langword="true"/> if <paramref name="value"/> is a known action; otherwise <see langword="false"/>.</returns>
    public static bool TryParseAction(string? value, out TpvAction action)
    {
        // The default is set before the lookup because an out parameter must be assigned;
        // TryGetValue overwrites it on success, and on failure the caller gets this value, so the
        // return value must be checked.
        action = TpvAction.ViewOrders;
        return value is not null && ByWire.TryGetValue(value, out action);
    }

    /// <summary>Parses a wire role name; <see langword="false"/> when <paramref name="value"/> is not a recognized role.</summary>
    /// <param name="value">Wire name to parse.</param>
    /// <param name="role">The parsed role.</param>
    /// <returns><see langword="true"/> if <paramref name="value"/> is a known role; otherwise <see langword="false"/>.</returns>
    public static bool TryParseRole(string? value, out TpvRole role)
    {
        role = value switch
        {
            "WAITER" => TpvRole.Waiter,
            "CASHIER" => TpvRole.Cashier,
            "MANAGER" => TpvRole.Manager,
            _ => (TpvRole)(-1),
        };
        return Enum.IsDefined(role);
    }
}
