namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Opaque conflict reasons for <c>OrderActionResponse.AccountConflictReason</c>. Only on
/// <c>ok: false, code: "conflict"</c> responses where <c>details</c> is absent; anything else
/// conflicts land in <c>details.backend_code</c> and
/// <c>BackendErrorCodes.IsKnownBackendCode</c> doesn't recognize them, so adapters must fall
/// back to the raw <c>code</c>.
/// </summary>
public static class AccountConflictReasons
{
    /// <summary>
    /// The caller's <c>expectedAccountHash</c> didn't match the backend's current hash
    /// (another device updated the bill) — or, for a request passing no hash, no client had
    /// ever updated it. Reload the order and retry. Also returned for no-change re-sends
    /// (e.g. canceling an already-cancelled line).
    /// </summary>
    public const string VersionMismatch = "VERSION_MISMATCH";

    /// <summary>
    /// Line add/cancel, or set-pax, against a CLOSED session.
    /// </summary>
    public const string NotOpen = "NOT_OPEN";
}
