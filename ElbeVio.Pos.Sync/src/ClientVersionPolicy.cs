/*
 * Tracks this app's version against the minimum and latest versions reported by the server, and
 * decides which requests are held back while the app is below that minimum. Observe stores the
 * reported values under a lock and raises Changed only when one of them actually differs.
 * IsOutdated and IsNewerAnnounced compare Current against those values through IsOlder.
 * IsBlockedWhenOutdated is static and looks only at the request method and path, so callers
 * combine it with IsOutdated themselves.
 */
namespace ElbeVio.Pos.Sync;

public sealed class ClientVersionPolicy
{
    public const string HeaderName = "X-Pos-Client-Version";

    private const string PosV1Prefix = "/api/pos/v1/";

    private readonly Lock _gate = new();

    public ClientVersionPolicy(string currentVersion)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(currentVersion);
        Current = currentVersion.Trim();
    }

    public string Current { get; }

    public string? Minimum { get; private set; }

    public string? Latest { get; private set; }

    public bool IsOutdated
    {
        get
        {
            // Copied into a local so the null check and the comparison see the same value, even if
            // Observe replaces it on another thread.
            var minimum = Minimum;
            return minimum is not null && IsOlder(Current, minimum);
        }
    }

    public bool IsNewerAnnounced
    {
        get
        {
            var latest = Latest;
            return latest is not null && IsOlder(Current, latest);
        }
    }

    public string OutdatedMessage =>
        $"Este TPV tiene la versión {Current} y el servidor pide al menos la {Minimum}. " +
        "Actualízalo en Ajustes › Acerca de para usar mesas, pedidos y clientes del servidor. La venta sigue funcionando.";

    public event EventHandler? Changed;

    public void Observe(string? minimum, string? latest)
    {
        var normalizedMinimum = string.IsNullOrWhiteSpace(minimum) ? null : minimum.Trim();
        var normalizedLatest = string.IsNullOrWhiteSpace(latest) ? null : latest.Trim();
        lock (_gate)
        {
            // An unchanged pair returns before Changed is raised. The comparison is ordinal text,
            // so "1.2" followed by "1.2.0" still counts as a change.
            if (string.Equals(normalizedMinimum, Minimum, StringComparison.Ordinal) &&
                string.Equals(normalizedLatest, Latest, StringComparison.Ordinal))
                return;
            Minimum = normalizedMinimum;
            Latest = normalizedLatest;
        }

        // Raised outside the lock, so handlers never run while holding _gate.
        Changed?.Invoke(this, EventArgs.Empty);
    }

    public static bool IsBlockedWhenOutdated(HttpMethod method, Uri? requestUri)
    {
        ArgumentNullException.ThrowIfNull(method);
        // Only writes can be blocked; GET, HEAD and OPTIONS requests, and a missing URI, always
        // pass.
        if (requestUri is null || method == HttpMethod.Get || method == HttpMethod.Head || method == HttpMethod.Options)
            return false;
        var path = requestUri.AbsolutePath;
        // The prefix is searched anywhere in the path, so a base path in front of it still
        // matches. For example, "/x/api/pos/v1/orders/7" gives "orders/7", which is blocked.
        var index = path.IndexOf(PosV1Prefix, StringComparison.Ordinal);
        if (index < 0)
            return false;
        var relative = path[(index + PosV1Prefix.Length)..];
        return relative.StartsWith("accounts", StringComparison.Ordinal)
            || relative.StartsWith("orders", StringComparison.Ordinal)
            || relative.StartsWith("customers", StringComparison.Ordinal);
    }

    public static bool IsOlder(string current, string minimum)
    {
        if (!Version.TryParse(Normalize(current), out var currentVersion) ||
            !Version.TryParse(Normalize(minimum), out var minimumVersion))
            return false;
        return Pad(currentVersion) < Pad(minimumVersion);
    }

    private static string Normalize(string version)
    {
        var suffix = version.IndexOfAny(['-', '+']);
        // A suffix found at index 0 is not cut, so the whole string is kept.
        var value = (suffix > 0 ? version[..suffix] : version).Trim();
        // Version.TryParse rejects a single component, so "2" becomes "2.0".
        return value.Contains('.', StringComparison.Ordinal) ? value : value + ".0";
    }

    private static Version Pad(Version value) => new(value.Major, value.Minor, Math.Max(value.Build, 0), Math.Max(value.Revision, 0));
}
