using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace ElbeVio.Pos.App.Services.Updates;

/// <summary>
/// Versión efectiva del binario que corre. Lee <see cref="AssemblyInformationalVersionAttribute"/> del EJECUTABLE
/// y lo parsea en semver + fecha de build + commit (formato "versión+yyyyMMdd.shacorto").
/// </summary>
public static class AppVersionInfo
{
    private static readonly Lazy<(string Version, string Informational, DateOnly? BuildDate, string? Commit)> Info
        = new(Read);

    /// <summary>"0.3.6" — sin la fecha+commit del informational.</summary>
    public static string Version => Info.Value.Version;

    /// <summary>El texto exacto del atributo ("0.3.6+20260516.e67c6ea"); lo que pide el log de arranque.</summary>
    public static string Informational => Info.Value.Informational;

    /// <summary>Del token +yyyyMMdd; null si no lo hay.</summary>
    public static DateOnly? BuildDate => Info.Value.BuildDate;

    /// <summary>Los 7 primeros hex del hash, en minúsculas; null sin hash.</summary>
    public static string? Commit => Info.Value.Commit;

    /// <summary>"v0.3.6".</summary>
    public static string ShortLabel => "v" + Version;

    /// <summary>
    /// "16/05/2026 · e67c6ea"; "16/05/2026" sin hash; solo el hash sin fecha; "compilación local" cuando
    /// no hay ninguna de las dos.
    /// </summary>
    public static string BuildLabel
    {
        get
        {
            // Holds at most two parts: the date and the commit.
            var parts = new List<string>(capacity: 2);
            if (BuildDate is { } date)
                parts.Add(date.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture));
            if (Commit is { Length: > 0 } hash)
                parts.Add(hash);

            return parts.Count == 0 ? "compilación local" : string.Join(" · ", parts);
        }
    }

    /// <summary>El parseo en sí. Internal y estático para probarlo con informationals ajenos.</summary>
    internal static (string Version, string Informational, DateOnly? BuildDate, string? Commit) Parse(string informational)
    {
        // Everything before '+' is the version; if there is no '+', the whole string is used as
        // the version and there are no metadata.
        var plus = informational.IndexOf('+', StringComparison.Ordinal);
        if (plus < 0)
            return (informational, informational, null, null); // sin metadatos: se muestra tal cual

        var version = informational[..plus];
        DateOnly? date = null;
        string? commit = null;
        // Tokens after '+' are split on '.'; empty tokens are dropped, and only the first token of
        // each kind is used.
        foreach (var token in informational[(plus + 1)..].Split('.', StringSplitOptions.RemoveEmptyEntries))
        {
            // Decidir por el aspecto del token, no por el orden.
            if (date is null && token.Length == 8
                && DateOnly.TryParseExact(token, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedDate))
            {
                date = parsedDate;
            }
            else if (commit is null && token.Length >= 7 && token.All(Uri.IsHexDigit))
            {
                // For example, the token E67C6EA9F becomes e67c6ea.
                commit = token[..7].ToLowerInvariant();
            }
        }

        return (version, informational, date, commit);
    }

    private static (string Version, string Informational, DateOnly? BuildDate, string? Commit) Read()
    {
        // Se prefiere el ejecutable; fuera de él (tests) se lee el ensamblado de esta clase.
        var assembly = Assembly.GetEntryAssembly()?.GetName().Name == "ElbeVio.Pos"
            ? Assembly.GetEntryAssembly()!
            : typeof(AppVersionInfo).Assembly;

        var raw = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        // When there is no informational attribute, the three-part assembly version is used for
        // both fields, or 0.0.0 when that is missing too.
        return string.IsNullOrWhiteSpace(raw)
            ? (assembly.GetName().Version?.ToString(3) ?? "0.0.0", assembly.GetName().Version?.ToString(3) ?? "0.0.0", null, null)
            : Parse(raw!.Trim());
    }
}
