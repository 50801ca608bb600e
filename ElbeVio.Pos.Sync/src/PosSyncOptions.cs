namespace ElbeVio.Pos.Sync;

/// <summary>
/// Sync endpoints, timeouts and polling intervals for the terminal.
/// </summary>
public sealed class PosSyncOptions
{
    /// <summary>
    /// The default points at a local server, so a terminal talking to a real server must set this.
    /// </summary>
    public Uri ServerBaseUrl { get; set; } = new("http://localhost:3000");

    public string? AppVersion { get; set; }

    public string? DeviceName { get; set; }

    public TimeSpan RequestTimeout { get; set; } = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Timeout for charges collected online at the store.
    /// </summary>
    public TimeSpan OnlineChargeTimeout { get; set; } = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Timeout when checking whether an online charge got through.
    /// </summary>
    public TimeSpan OnlineChargeLookupTimeout { get; set; } = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Builds a fresh message handler per call.
    /// </summary>
    public Func<HttpMessageHandler>? HttpMessageHandlerFactory { get; set; }

    /// <summary>
    /// A heartbeat is sent every 60 s. The stream ping timeout of 45 s is a separate bound on
    /// silence from the server.
    /// </summary>
    public TimeSpan HeartbeatInterval { get; set; } = TimeSpan.FromSeconds(60);

    public TimeSpan StreamReconnectDelay { get; set; } = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Silence on the stream past this bound means the connection is dead and must be dropped
    /// and reconnected.
    /// </summary>
    public TimeSpan StreamPingTimeout { get; set; } = TimeSpan.FromSeconds(45);

    public TimeSpan OutboxPollInterval { get; set; } = TimeSpan.FromSeconds(5);

    public TimeSpan AccountsRefreshDebounce { get; set; } = TimeSpan.FromMilliseconds(300);

    /// <summary>
    /// Polling every 5 min keeps a value within the 10 min StockFreshFor window, even if one poll
    /// is missed.
    /// </summary>
    public TimeSpan StockPollInterval { get; set; } = TimeSpan.FromMinutes(5);

    /// <summary>A cached stock value younger than this still makes its article "known".</summary>
    public TimeSpan StockFreshFor { get; set; } = TimeSpan.FromMinutes(10);

    /// <summary>Lower bound between two stock refreshes triggered by product events: a burst of charges must not become a burst of requests.</summary>
    public TimeSpan StockRefreshDebounce { get; set; } = TimeSpan.FromSeconds(2);

    public TimeSpan ClockWarningThreshold { get; set; } = TimeSpan.FromSeconds(60);

    public bool RunBackgroundWorkers { get; set; } = true;
}
