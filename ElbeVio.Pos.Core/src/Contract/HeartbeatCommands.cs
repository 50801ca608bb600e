namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Known command tokens for <see cref="HeartbeatResponse.Command"/>.
/// <c>null</c> means no pending command.
/// </summary>
public static class HeartbeatCommands
{
    /// <summary>
    /// Lowercase tokens, unlike most other vocabularies here; a null command means nothing is
    /// pending.
    /// </summary>
    public const string ResyncCatalog = "resync_catalog";
    public const string Logout = "logout";

    /// <summary>
    /// Device revoked by an owner from the BO management page; fields are then omitted.
    /// </summary>
    public const string Revoked = "revoked";
}
