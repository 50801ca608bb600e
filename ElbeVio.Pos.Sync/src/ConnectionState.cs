namespace ElbeVio.Pos.Sync;

/// <summary>
/// Link states reported to the UI. Unpaired and Revoked both mean sync cannot run until the till is
/// paired again.
/// </summary>
public enum ConnectionState
{
    Unknown,
    Online,
    Offline,
    /// <summary>POS has no secret on this site yet; linking is required before sync.</summary>
    Unpaired,
    /// <summary>Server returned 401 — the cashier-entered secret was rotated/revoked; re-pair required.</summary>
    Revoked,
}
