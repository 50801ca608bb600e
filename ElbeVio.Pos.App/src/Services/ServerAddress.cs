namespace ElbeVio.Pos.App.Services;

/// <summary>
/// Where the till reads the platform address from, in one file in the data directory.
/// </summary>
public sealed class ServerAddressStore(string dataDirectory)
{
    /// <summary>The file the platform address lives in.</summary>
    public const string FileName = "server.json";

    /// <summary>Where the address is stored, for support to point at.</summary>
    public string FilePath { get; } = Path.Combine(dataDirectory, FileName);

    /// <summary>
    /// The stored address, or null when there is none or it cannot be read. A legacy address is
    /// migrated and saved back.
    /// </summary>
    public Uri? Load()
    {
        try
        {
            if (!File.Exists(FilePath))
            {
                return null;
            }
            var node = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(FilePath));
            // A non-string value or a non-object root throws InvalidOperationException, which the
            // catch below turns into null.
            if (!TryParse(node?["serverBaseUrl"]?.GetValue<string>(), out var url))
            {
                // A file we cannot read is the same with nothing in it: every place reaches
                // for its built-in address.
                return null;
            }
            if (PlatformDomains.IsLegacy(url))
            {
                url = PlatformDomains.MigrateLegacy(url);
                // If this save fails with an IO or access error, the catch returns null even
                // though the address itself was read.
                Save(url);
            }
            return url;
        }
        catch (Exception ex) when (ex is IOException or System.Text.Json.JsonException or UnauthorizedAccessException or InvalidOperationException)
        {
            // Unreadable state is practically the same as no state: reach for the built-in
            // address instead of taking the till down with the file.
            return null;
        }
    }

    public void Save(Uri url)
    {
        ArgumentNullException.ThrowIfNull(url);

        Directory.CreateDirectory(dataDirectory);
        var json = new System.Text.Json.Nodes.JsonObject
        {
            ["serverBaseUrl"] = url.ToString().TrimEnd('/'),
        };
        // Writing to a temp file and then moving it over means an interrupted write leaves the
        // previous file whole, not a truncated one that Load would read as no address.
        var tmp = FilePath + ".tmp";
        File.WriteAllText(tmp, json.ToJsonString(new System.Text.Json.JsonSerializerOptions { WriteIndented = true }));
        File.Move(tmp, FilePath, overwrite: true);
    }

    /// <summary>
    /// Reads what the customer typed as an address: a bare host (taken as https, or http on a
    /// local network host), or a full URL with no query or fragment.
    /// </summary>
    public static bool TryParse(string? text, out Uri? uri)
    {
        uri = null;
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }
        var trimmed = text.Trim();
        if (!trimmed.Contains("://", StringComparison.Ordinal))
        {
            // This probe exists only to read the host and port for the local-network check.
            if (!Uri.TryCreate("http://" + trimmed, UriKind.Absolute, out var probe))
            {
                return false;
            }
            trimmed = (IsLocalNetworkHost(probe) ? "http://" : "https://") + trimmed;
        }
        // Schemes other than http and https are refused, as are addresses with a '?' query or a
        // '#' fragment.
        if (!Uri.TryCreate(trimmed, UriKind.Absolute, out var parsed)
            || parsed.Scheme is not ("http" or "https")
            || string.IsNullOrEmpty(parsed.Host)
            || !string.IsNullOrEmpty(parsed.Query)
            || !string.IsNullOrEmpty(parsed.Fragment))
        {
            return false;
        }
        uri = parsed;
        return true;
    }

    // HTTP is only assumed for hosts that are plainly on the restaurant's own network; anything
    // else defaults to HTTPS.
    private static bool IsLocalNetworkHost(Uri probe) =>
        // An explicit port other than 443 means the intranet.
        (!probe.IsDefaultPort && probe.Port != 443)
        // A bare IP address, loopback, a dotless hostname or a local suffix.
        || probe.HostNameType is UriHostNameType.IPv4 or UriHostNameType.IPv6
        || probe.IsLoopback
        || !probe.Host.Contains('.', StringComparison.Ordinal)
        || probe.Host.EndsWith(".local", StringComparison.OrdinalIgnoreCase)
        || probe.Host.EndsWith(".lan", StringComparison.OrdinalIgnoreCase);
}

/// <summary>
/// Re-points a running till at a different platform.
/// </summary>
public sealed class ServerAddress(ServerAddressStore store, Uri initial, Action<Uri>? apply = null) : ElbeVio.Pos.Sync.IServerEndpointProvider
{
    /// <summary>
    /// The field is volatile so threads reading ServerBaseUrl see the latest address after Change
    /// without a lock.
    /// </summary>
    private volatile Uri _current = initial;

    /// <summary>
    /// Current and ServerBaseUrl return the same field.
    /// </summary>
    public Uri Current => _current;

    /// <summary>
    /// The platform this till answers to right now.
    /// </summary>
    public Uri ServerBaseUrl => _current;

    /// <summary>
    /// Raised after the platform has been re-pointed.
    /// </summary>
    public event EventHandler? Changed;

    /// <summary>
    /// Re-points the till: persists the address for the next start, then applies it to the
    /// running till and raises <see cref="Changed"/>.
    /// </summary>
    public void Change(Uri url)
    {
        ArgumentNullException.ThrowIfNull(url);
        // Saving comes first. If it throws, the running till keeps its address and Changed is not
        // raised.
        store.Save(url);
        _current = url;
        apply?.Invoke(url);
        Changed?.Invoke(this, EventArgs.Empty);
    }
}
