namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Detail surfaced with <c>409 DeviceRejoinConflict</c> AND
/// <c>409 AssignException</c> when
/// <c>POST /api/v1/pos/display/open-account</c> observes that ANOTHER
/// device owns the active-order slot. Mirrors the legacy
/// <c>MESA OCCUPIED BY ROLE X</c> branch at the low-level
/// <c>open_account.php?account_open=list</c> endpoint, but without the
/// generic {@code ACTIVE_ORDER_LOCKED} cliff.
///
/// The cashier app surfaces a branded "Recuperar cuenta activa"
/// dialog (Android: MaterialAlertDialogBuilder, iOS: SwiftUI .alert)
/// with the conflict reason, the foreign device's serial + a follow-up
/// affordance for the admin escape hatch
/// (<c>POST /api/v1/pos/devices/{otherDeviceId}/release-active</c>).
/// </summary>
public sealed record AccountConflictDetails
{
    /// <summary>
    /// One of:
    /// <list type="bullet">
    /// <item>
    /// <description>
    /// <c>"active-order-locked"</c> — SQL <c>ACTIVE_ORDER_LOCKED</c>
    /// signal from the Slim adapter (defensive pre-check; see
    /// <c>d-open-account.php</c>).
    /// </description>
    /// </item>
    /// <item>
    /// <description>
    /// <c>"already-assigned"</c> — PHP <c>AssignException</c> signal
    /// from <c>PosAssignOrder</c> (the older cashier path).
    /// </description>
    /// </item>
    /// </list>
    /// </summary>
    public required string Reason { get; init; }

    /// <summary>
    /// The conflicting account the other device owns. Populated by the
    /// Slim adapter's defensive pre-check; nullable because the
    /// AssignException path doesn't have a follow-up SELECT.
    /// </summary>
    public OpenOrder? Account { get; init; }
}
