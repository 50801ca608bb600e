namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Warning vocabulary for sale batch items and the presale read endpoint.
/// </summary>
public static class SaleWarningCodes
{
    /// <summary>Snapshot-vs-catalog price mismatch.</summary>
    public const string PriceMismatch = "PRICE_MISMATCH";
    /// <summary>
    /// Lenient warnings: the sale still syncs even when the catalog does not know the referenced
    /// item.
    /// </summary>
    public const string UnknownProduct = "UNKNOWN_PRODUCT";
    public const string UnknownModifier = "UNKNOWN_MODIFIER";
    public const string UnknownTable = "UNKNOWN_TABLE";
    /// <summary>Actor user deactivated between validation and sync; sync still succeeded.</summary>
    public const string UserInactive = "USER_INACTIVE";
    /// <summary>TPV-role mismatch between device snapshot and user catalog; sync still succeeded.</summary>
    public const string PermissionMismatch = "PERMISSION_MISMATCH";
    /// <summary>
    /// Raised when SaleAt differs from the remote clock by more than ContractLimits.ClockSkewMaxMs
    /// (60000 ms).
    /// </summary>
    public const string ClockSkew = "CLOCK_SKEW";
    /// <summary>
    /// Raised when the sale is older than LateSyncThresholdMs (one day), instead of failing
    /// validation.
    /// </summary>
    public const string LateSync = "LATE_SYNC";
    /// <summary>
    /// These three report invoice hash-chain problems; CashWarningCodes must not carry them.
    /// </summary>
    public const string ChainGap = "CHAIN_GAP";
    public const string HashMismatch = "HASH_MISMATCH";
    public const string PreviousHashMismatch = "PREVIOUS_HASH_MISMATCH";
    /// <summary>The sale's <c>cashSessionUuid</c> is not known to the backend, so the sale
    /// was written un-linked.</summary>
    public const string CashSessionUnknown = "CASH_SESSION_UNKNOWN";
    /// <summary>A refund's <c>original.saleUuid</c> is absent from the backend.</summary>
    public const string OriginalSaleUnknown = "ORIGINAL_SALE_UNKNOWN";
    /// <summary>
    /// The sale's actor was not recognized; sync still succeeded with this warning — same
    /// leniency as <see cref="CashSessionUnknown"/>/<see cref="OriginalSaleUnknown"/> above.
    /// </summary>
    public const string UserUnknown = "USER_UNKNOWN";

    /// <summary>
    /// Re-sent <c>sale</c> op whose cash session was already closed.
    /// See <see cref="CashWarningCodes.CashSessionClosed"/>.
    /// </summary>
    public const string CashSessionClosed = "CASH_SESSION_CLOSED";
}
