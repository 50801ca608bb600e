using System.Collections.Generic;

namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Transversal payload error codes per <c>openspec/specs/pos-api-contract/spec.md</c> § “Transversal payload error envelope”.
/// These values are emitted verbatim in <see cref="ServerErrorBody.Code"/>.
/// Per-entity codes (e.g. <c>ORDER_CONFLICT</c>, <c>INVOICE_NUMBER_CONFLICT</c>) live in their respective entity specs.
/// </summary>
public static class PosErrorCodes
{
    /// <summary>
    /// These strings are sent verbatim as error codes, so changing any value breaks matching on the
    /// other side.
    /// </summary>
    public const string Unauthorized = "UNAUTHORIZED";
    public const string DeviceRevoked = "DEVICE_REVOKED";
    public const string TerminalInactive = "TERMINAL_INACTIVE";
    public const string RestaurantInactive = "RESTAURANT_INACTIVE";
    public const string PairingCodeInvalid = "PAIRING_CODE_INVALID";
    public const string ValidationError = "VALIDATION_ERROR";
    public const string NotFound = "NOT_FOUND";
    public const string OrderConflict = "ORDER_CONFLICT";
    public const string InvoiceNumberConflict = "INVOICE_NUMBER_CONFLICT";
    public const string InvoiceSeriesMismatch = "INVOICE_SERIES_MISMATCH";
    public const string ChainConflict = "CHAIN_CONFLICT";
    public const string CashSessionConflict = "CASH_SESSION_CONFLICT";
    public const string RateLimited = "RATE_LIMITED";
    public const string Internal = "INTERNAL";
    public const string Forbidden = "FORBIDDEN";
    public const string Unprocessable = "UNPROCESSABLE";

    /// <summary>
    /// Item-level retryable error codes, per
    /// <c>openspec/specs/pos-api-contract/spec.md</c> § “Per-entity retryable set is closed and additive”.
    /// All codes NOT in this set are permanent (FR-6.5).
    /// </summary>
    public static readonly IReadOnlySet<string> RetryableItemErrorCodes =
        new HashSet<string>(StringComparer.Ordinal)
        {
            Internal,
            CashSessionConflict,
        };

    /// <summary>
    /// A null code counts as not retryable, so an item error with no code is treated as permanent.
    /// </summary>
    public static bool IsRetryableItemError(string? code) =>
        code is not null && RetryableItemErrorCodes.Contains(code);
}
