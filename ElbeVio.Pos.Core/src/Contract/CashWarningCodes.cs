namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Warning vocabulary for cash-close batch items. Sale-only machinery (stock, print,
/// invoice-chain warnings) MUST NOT appear on cash responses.
/// </summary>
public static class CashWarningCodes
{
    /// <summary>Declared counts don't match the expected breakdown; close succeeded.</summary>
    public const string TotalsMismatch = "TOTALS_MISMATCH";
    /// <summary>Actor user deactivated; sync still succeeded.</summary>
    public const string UserInactive = "USER_INACTIVE";
    /// <summary>TPV-role mismatch between device and user; sync still succeeded.</summary>
    public const string PermissionMismatch = "PERMISSION_MISMATCH";
    /// <summary>Device clock skew at close.</summary>
    public const string ClockSkew = "CLOCK_SKEW";
    /// <summary>
    /// Flagged when the event is older than ContractLimits.LateSyncThresholdMs (86400000 ms, one
    /// day); sync still succeeded.
    /// </summary>
    public const string LateSync = "LATE_SYNC";
    /// <summary>
    /// Re-sent <c>cash_event</c> op whose original close already landed.
    /// </summary>
    public const string CashSessionClosed = "CASH_SESSION_CLOSED";
}
