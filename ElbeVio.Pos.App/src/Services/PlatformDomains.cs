namespace ElbeVio.Pos.App.Services;

/// <summary>
/// Migración del dominio de la plataforma: el servicio ha migrado de <c>elbefen.app</c> a
/// <c>elbevio.es</c>.
///
/// <para>
/// El TPV reescribe cualquier referencia antigua a los dominios heredados al host actual,
/// de forma idempotente: las URLs que ya apuntan a otro host se devuelven sin tocar.
/// </para>
/// </summary>
public static class PlatformDomains
{
    /// <summary>
    /// Dominio raíz actual de la plataforma.
    /// </summary>
    public const string Current = "elbevio.es";

    /// <summary>Dominios heredados (pre-migración) a reescribir al actual.</summary>
    private static readonly string[] Legacy = ["elbefen.app", "www.elbefen.app"];

    /// <summary>
    /// ¿El host de <paramref name="url"/> es un dominio heredado (pre-migración)?
    /// </summary>
    public static bool IsLegacy(Uri url)
    {
        ArgumentNullException.ThrowIfNull(url);
        // Only the exact hosts in Legacy match, ignoring case; subdomains other than www are left
        // alone.
        return Legacy.Contains(url.Host, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Reescribe los antiguos de <c>elbefen.app</c> al dominio actual por HTTPS, conservando
    /// ruta, consulta y fragmento. Las URLs que ya apuntan al dominio actual (o a cualquier
    /// host no heredado) se devuelven sin tocar.
    /// </summary>
    public static Uri MigrateLegacy(Uri url)
    {
        ArgumentNullException.ThrowIfNull(url);
        if (!IsLegacy(url))
        {
            return url;
        }
        return new UriBuilder(url) { Host = Current, Scheme = Uri.UriSchemeHttps, Port = -1 }.Uri;
    }
}
