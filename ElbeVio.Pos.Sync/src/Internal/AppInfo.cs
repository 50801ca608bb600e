using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace ElbeVio.Pos.Sync.Internal;

/// <summary>
/// Datos de la aplicación y del equipo para el vínculo y las peticiones de pedidos: versión, sistema, nombre y una huella
/// <b>estable</b> de la máquina.
/// </summary>
internal static class AppInfo
{
    /// <summary>Versión de la app: la de la opción, o la informacional de ensamblado <b>sin</b> el sufijo de commit
    /// (<c>+1f…</c>); si tampoco, la del ensamblado entero. Nunca cadena vacía.</summary>
    public static string Version(PosSyncOptions options)
    {
        // An explicit option wins and is trimmed and capped at 50 characters.
        if (!string.IsNullOrWhiteSpace(options.AppVersion))
        {
            return Truncate(options.AppVersion.Trim(), 50);
        }

        Assembly assembly = Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly;

        // El sufijo +hash no se manda al servidor.
        string? informational = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        if (!string.IsNullOrWhiteSpace(informational))
        {
            // plus > 0 keeps a leading '+' intact: "+abc" is sent whole rather than as an empty
            // string.
            int plus = informational.IndexOf('+', StringComparison.Ordinal);
            string raw = plus > 0 ? informational[..plus] : informational;
            return Truncate(raw, 50);
        }

        return assembly.GetName().Version?.ToString(3) ?? "0.0.0";
    }

    /// <summary>Sistema operativo abreviado: la raíz (windows/macos/linux/other) más la arquitectura en minúsculas.</summary>
    public static string OsShort() =>
        (OperatingSystem.IsWindows() ? "windows" : OperatingSystem.IsMacOS() ? "macos" : OperatingSystem.IsLinux() ? "linux" : "other")
        + "; " + RuntimeInformation.OSArchitecture.ToString().ToLowerInvariant();

    /// <summary>Descripción legible del sistema y la arquitectura, recortada a 100 caracteres.</summary>
    public static string OsDescription() =>
        Truncate($"{RuntimeInformation.OSDescription.Trim()} ({RuntimeInformation.OSArchitecture})", 100);

    /// <summary>Nombre del equipo: el de la opción o, si no, el del sistema. Máximo 100 caracteres.</summary>
    public static string DeviceName(PosSyncOptions options) =>
        Truncate(string.IsNullOrWhiteSpace(options.DeviceName) ? Environment.MachineName : options.DeviceName.Trim(), 100);

    /// <summary>Huella estable de la máquina: el GUID de <c>HKLM\SOFTWARE\Microsoft\Cryptography</c> (Windows) o, si no se
    /// puede leer, el nombre del equipo + arquitectura. SHA-256 en hex minúsculas.</summary>
    public static string MachineId()
    {
        string? raw = null;

        if (OperatingSystem.IsWindows())
        {
            try
            {
                // GetValue returns null when the key or value is absent, which falls back to the
                // name-based source.
                raw = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography", "MachineGuid", null) as string;
            }
            catch (System.Security.SecurityException)
            {
                raw = null;
            }
            catch (System.IO.IOException)
            {
                raw = null;
            }
        }

        // This fallback changes if the machine is renamed, so the fingerprint is only as stable as
        // the name.
        raw ??= Environment.MachineName + "|" + RuntimeInformation.OSArchitecture;

        // The fixed prefix scopes the hash to this app, so the raw GUID is never sent and differs
        // from other uses of it.
        byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes("c2c-pos|" + raw));
        // 32-byte hash gives a 64-character lowercase hex string.
        return Convert.ToHexStringLower(hash);
    }

    private static string Truncate(string value, int max) => value.Length <= max ? value : value[..max];
}
