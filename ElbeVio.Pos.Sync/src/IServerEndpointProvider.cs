namespace ElbeVio.Pos.Sync;

/// <summary>
/// Late-binding address for the B2B server. <see cref="Http.IPosApiClient"/> is built once at
/// startup; a cashier choosing the server URL on the settings surface must take
/// effect without a process restart, so the client resolves its base URL through this per
/// request instead of baking it in at construction.
/// </summary>
public interface IServerEndpointProvider
{
    /// <summary>
    /// Read per request, never cached by the client, so a settings change applies to the next call
    /// without a restart.
    /// </summary>
    Uri ServerBaseUrl { get; }

    /// <summary>Raised after the effective server URL changes.</summary>
    event EventHandler? Changed;
}
