using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ElbeVio.Pos.App.Services.Updates;

/// <summary>Dónde mirar: una ruta del servidor y un canal. Inmutable; viaja con las descargas.</summary>
public sealed record UpdateFeed(Uri Url, string? Channel, string Source);

/// <summary>
/// La preferencia del establecimiento vive <b>en su propia carpeta de datos</b>.
///
/// Se lee en cada comprobación: es un fichero de pocos bytes y así el cambio se aplica sin reiniciar.
/// </summary>
public sealed class UpdateSettingsStore
{
    /// <summary>
    /// Changing these constants moves where the file is looked for and where the server default
    /// points.
    /// </summary>
    public const string FileName        = "updates.json";
    public const string DefaultFeedPath = "downloads/pos/";

    private readonly string _dataDirectory;

    public UpdateSettingsStore(string dataDirectory) => _dataDirectory = dataDirectory;

    public string FilePath => Path.Combine(_dataDirectory, FileName);

    /// <summary>Fichero vacío o ausente = "usar lo que mande el servidor".</summary>
    public (string? FeedUrl, string? Channel) Load()
    {
        // Only the exception types listed below are swallowed; any other error reaches the caller.
        try
        {
            if (!File.Exists(FilePath)) return (null, null);
            var node = JsonNode.Parse(File.ReadAllText(FilePath));
            // A value that is not a string, such as a number, reads as null, so it counts as
            // missing.
            return (Text(node?["feedUrl"]), Text(node?["channel"]));
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException
                                or InvalidOperationException or FormatException)
        {
            // Un fichero corrupto no puede impedir las actualizaciones: se ignora y decide el servidor.
            return (null, null);
        }
    }

    /// <summary>Orden de precedencia: el fichero gana a <c>appsettings</c>; el servidor decide si no.</summary>
    public UpdateFeed Resolve(PosUpdateOptions options, Uri serverBaseUrl)
    {
        ArgumentNullException.ThrowIfNull(options);
        ArgumentNullException.ThrowIfNull(serverBaseUrl);

        var (feed, channel) = Load();
        // Only the channel from the file wins over appsettings; a blank appsettings channel means
        // no channel at all.
        channel ??= string.IsNullOrWhiteSpace(options.Channel) ? null : options.Channel.Trim();

        // If the file's URL does not parse or uses another scheme, resolution falls through to
        // appsettings without an error.
        if (TryFeed(feed, out var fromFile)) return new UpdateFeed(fromFile, channel, UpdateSettingsStore.FileName);

        // Vacío en appsettings = decide la instalación: updates.json, o en su defecto el servidor.
        if (TryFeed(options.FeedUrl, out var fromConfig)) return new UpdateFeed(fromConfig, channel, "appsettings.json");

        var server = serverBaseUrl.ToString();
        var fallback = new Uri(new Uri(server.EndsWith('/') ? server : server + "/"), DefaultFeedPath);
        return new UpdateFeed(fallback, channel, "servidor");
    }

    /// <summary>Solo http, https o una ruta local: lo que escriba un administrador no abre otra cosa.</summary>
    static bool TryFeed(string? text, out Uri uri)
    {
        uri = null!;
        if (string.IsNullOrWhiteSpace(text)) return false;

        var trimmed = text.Trim();
        // The slash is added before parsing so that the URL always ends up as a folder.
        if (!trimmed.EndsWith('/')) trimmed += "/";

        if (Uri.TryCreate(trimmed, UriKind.Absolute, out var parsed)
            && (parsed.Scheme == Uri.UriSchemeHttps || parsed.Scheme == Uri.UriSchemeHttp || parsed.IsFile))
        {
            // File URIs are returned unchanged; only http and https go through MigrateLegacy.
            uri = parsed.IsFile ? parsed : PlatformDomains.MigrateLegacy(parsed);
            return true;
        }
        return false;
    }

    static string? Text(JsonNode? node)
        => node is JsonValue v && v.TryGetValue<string>(out var s) && !string.IsNullOrWhiteSpace(s) ? s.Trim() : null;
}
