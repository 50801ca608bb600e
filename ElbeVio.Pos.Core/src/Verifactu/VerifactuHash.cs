namespace ElbeVio.Pos.Core.Verifactu;

using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Huella SHA-256 de registros VERI*FACTU (SIF). Port 1:1 de verifactuHash.js.
/// Invariante: 64 caracteres hex MAYÚSCULA. Cadena de entrada en UTF-8 (NO ASCII).
/// </summary>
public sealed record AltaHashFields(
    string IDEmisorFactura,
    string NumSerieFactura,
    string FechaExpedicionFactura, // dd-mm-yyyy
    string TipoFactura,
    string CuotaTotal,              // formato F2
    string ImporteTotal,            // formato F2
    string Huella,
    string FechaHoraHusoGenRegistro); // ISO 8601 con offset

/// <summary>
/// Campos para la Huella de un registro de anulación (RegistroAnulacion).
/// </summary>
public sealed record AnulacionHashFields(
    string IDEmisorFacturaAnulada,
    string NumSerieFacturaAnulada,
    string FechaExpedicionFacturaAnulada,
    string Huella,
    string FechaHoraHusoGenRegistro);

public static class VerifactuHash
{
    /// <summary>
    /// Port de buildAltaHashInput: label '=' valor, unidos por '&amp;', TODO valor pasa por
    /// trim (igual que <c>String(s ?? '').trim()</c> del JS). En C#/.NET, Trim() recorta el
    /// mismo conjunto de espacios unicode que JS trim() (misma base: WhiteSpace de Unicode).
    /// </summary>
    public static string BuildAltaHashInput(AltaHashFields f)
    {
        // Null is rejected up front; only the fields inside the record may be null.
        ArgumentNullException.ThrowIfNull(f);
        // The label order and the '&' separator are part of the hash input, so reordering,
        // renaming or adding a field changes every fingerprint and breaks the official vectors.
        return string.Join('&',
            "IDEmisorFactura=" + V(f.IDEmisorFactura),
            "NumSerieFactura=" + V(f.NumSerieFactura),
            "FechaExpedicionFactura=" + V(f.FechaExpedicionFactura),
            "TipoFactura=" + V(f.TipoFactura),
            "CuotaTotal=" + V(f.CuotaTotal),
            "ImporteTotal=" + V(f.ImporteTotal),
            "Huella=" + V(f.Huella),
            "FechaHoraHusoGenRegistro=" + V(f.FechaHoraHusoGenRegistro));
    }

    /// <summary>Port de buildAnulacionHashInput.</summary>
    public static string BuildAnulacionHashInput(AnulacionHashFields f)
    {
        // Null is rejected up front; only the fields inside the record may be null.
        ArgumentNullException.ThrowIfNull(f);
        return string.Join('&',
            "IDEmisorFacturaAnulada=" + V(f.IDEmisorFacturaAnulada),
            "NumSerieFacturaAnulada=" + V(f.NumSerieFacturaAnulada),
            "FechaExpedicionFacturaAnulada=" + V(f.FechaExpedicionFacturaAnulada),
            "Huella=" + V(f.Huella),
            "FechaHoraHusoGenRegistro=" + V(f.FechaHoraHusoGenRegistro));
    }

    /// <summary>
    /// SHA-256 sobre bytes UTF-8 de la cadena, hex MAYÚSCULA 64 chars.
    /// Replica el toUpperCase() del JS: solo a-z MAYÚSCULA (no unicode exótico).
    /// </summary>
    public static string Sha256HexUpper(string input)
    {
        ArgumentNullException.ThrowIfNull(input);
        // Hashing UTF-8 rather than ASCII keeps non-ASCII characters in series numbers or issuer
        // ids from collapsing to '?' and giving a different fingerprint.
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(input));
        return Convert.ToHexString(hash); // .NET Convert.ToHexString emite MAYÚSCULA
    }

    /// <summary>Huella de alta = SHA-256 hex UPPER de la cadena canónica UTF-8.</summary>
    public static string ComputeAltaHash(AltaHashFields f) => Sha256HexUpper(BuildAltaHashInput(f));

    /// <summary>Huella de anulación = SHA-256 hex UPPER de la cadena canónica UTF-8.</summary>
    public static string ComputeAnulacionHash(AnulacionHashFields f) =>
        Sha256HexUpper(BuildAnulacionHashInput(f));

    /// <summary>Formato exacto esperado del hash VERI*FACTU: 64 chars hex UPPER.</summary>
    public static bool IsValidHashFormat(string? hash) =>
        hash is not null && hash.Length == 64 && hash.All(c => c is (>= '0' and <= '9') or (>= 'A' and <= 'F'));

    /// <summary>
    /// Self-test contra los vectores oficiales de la AEAT:
    /// Ejemplo Alta 1 -> 3C464DAF61ACB827C65FDA19F352A4E3BDC2C640E9E9FC4CC058073F38F12F60
    /// Ejemplo Alta 2 -> F7B94CFD8924EDFF273501B01EE5153E4CE8F259766F88CF6ACB8935802A2B97
    /// Ejemplo Anulación 3 -> 177547C0D57AC74748561D054A9CEC14B4C4EA23D1BEFD6F2E69E3A388F90C68
    /// </summary>
    /// <returns>Par (ok, mensajes de fallo).</returns>
    public static (bool Passed, IReadOnlyList<string> Failures) RunSelfTest()
    {
        // All three vectors are checked even after a failure, so the list names every failing
        // case, not just the first one.
        var failures = new List<string>();
        if (ComputeAltaHash(OfficialVectors.Alta1) != OfficialVectors.Alta1Expected)
        {
            failures.Add("alta1");
        }

        if (ComputeAltaHash(OfficialVectors.Alta2) != OfficialVectors.Alta2Expected)
        {
            failures.Add("alta2");
        }

        if (ComputeAnulacionHash(OfficialVectors.Anulacion3) != OfficialVectors.Anulacion3Expected)
        {
            failures.Add("anulacion3");
        }

        // Passed is true only when the list is empty, and callers get the list either way.
        return (failures.Count == 0, failures);
    }

    /// <summary>
    /// Every field passes through here, so null becomes an empty value and a field of only spaces
    /// hashes the same as an empty one; trimming here must stay identical on both record kinds or
    /// the chained hashes diverge.
    /// </summary>
    private static string V(string? value) => JsMath.Trim(value);

    /// <summary>Vectores oficiales de la AEAT.</summary>
    public static class OfficialVectors
    {
        public const string Alta1Expected = "3C464DAF61ACB827C65FDA19F352A4E3BDC2C640E9E9FC4CC058073F38F12F60";
        public const string Alta2Expected = "F7B94CFD8924EDFF273501B01EE5153E4CE8F259766F88CF6ACB8935802A2B97";
        public const string Anulacion3Expected = "177547C0D57AC74748561D054A9CEC14B4C4EA23D1BEFD6F2E69E3A388F90C68";

        public static readonly AltaHashFields Alta1 = new(
            IDEmisorFactura: "89890001K",
            NumSerieFactura: "12345678/G33",
            FechaExpedicionFactura: "01-01-2024",
            TipoFactura: "F1",
            CuotaTotal: "12.35",
            ImporteTotal: "123.45",
            Huella: string.Empty,
            FechaHoraHusoGenRegistro: "2024-01-01T19:20:30+01:00");

        /// <summary>
        /// Alta2 chains onto Alta1 by carrying Alta1Expected as its Huella, and Anulacion3 carries
        /// Alta2Expected, so one wrong vector makes the later checks fail too.
        /// </summary>
        public static readonly AltaHashFields Alta2 = new(
            IDEmisorFactura: "89890001K",
            NumSerieFactura: "12345679/G34",
            FechaExpedicionFactura: "01-01-2024",
            TipoFactura: "F1",
            CuotaTotal: "12.35",
            ImporteTotal: "123.45",
            Huella: "3C464DAF61ACB827C65FDA19F352A4E3BDC2C640E9E9FC4CC058073F38F12F60",
            FechaHoraHusoGenRegistro: "2024-01-01T19:20:35+01:00");

        public static readonly AnulacionHashFields Anulacion3 = new(
            IDEmisorFacturaAnulada: "89890001K",
            NumSerieFacturaAnulada: "12345679/G34",
            FechaExpedicionFacturaAnulada: "01-01-2024",
            Huella: "F7B94CFD8924EDFF273501B01EE5153E4CE8F259766F88CF6ACB8935802A2B97",
            FechaHoraHusoGenRegistro: "2024-01-01T19:20:40+01:00");
    }
}
