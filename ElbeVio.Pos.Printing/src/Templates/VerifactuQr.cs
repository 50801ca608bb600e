/*
 * Builds the verification URL behind the tax QR on a ticket. UrlFor normalizes the restaurant's
 * tax id, formats the amount and issue date through VerifactuFormat, and hands them to BuildUrl.
 * BuildUrl percent-encodes each value as a query parameter on the base URL for the chosen
 * environment. IsActiveFor decides separately whether the QR applies at a given issue time.
 */
using System.Globalization;
using System.Text;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Verifactu;
namespace ElbeVio.Pos.Printing.Templates;

public static class VerifactuQr
{
    public const string Label = "QR tributario:";
    public const string Legend = "VERI*FACTU";
    public const string ProductionBaseUrl = "https://www2.agenciatributaria.gob.es/wlpl/TIKE-CONT/ValidarQR";
    public const string PreproductionBaseUrl = "https://prewww2.aeat.es/wlpl/TIKE-CONT/ValidarQR";

    /// <summary>
    /// Any environment value other than Preproduction selects the production base.
    /// </summary>
    public static string BaseUrl(VerifactuQrEnvironment environment) => environment == VerifactuQrEnvironment.Preproduction
        ? PreproductionBaseUrl
        : ProductionBaseUrl;

    public static string BuildUrl(string nif, string numSerie, string fecha, string importe, VerifactuQrEnvironment environment) =>
        $"{BaseUrl(environment)}?nif={EncodeUriComponent(nif)}&numserie={EncodeUriComponent(numSerie)}&fecha={EncodeUriComponent(fecha)}&importe={EncodeUriComponent(importe)}";

    public static string? UrlFor(Sale sale, CatalogRestaurant restaurant, VerifactuQrEnvironment environment)
    {
        ArgumentNullException.ThrowIfNull(sale);
        ArgumentNullException.ThrowIfNull(restaurant);
        var nif = VerifactuFormat.NormalizeNif(restaurant.Cif);
        // Without a usable tax id the method returns null instead of throwing.
        if (nif is null)
            return null;
        // The tip is left out of the amount: a total of 2350 cents with a 150 cent tip gives 2200
        // cents.
        var amount = VerifactuFormat.FormatAmount(sale.TotalCents - sale.TipCents);
        var fecha = VerifactuFormat.FormatFechaAeat(sale.Invoice.IssuedAt);
        return BuildUrl(nif, sale.Invoice.Number, fecha, amount, environment);
    }

    public static bool IsActiveFor(CatalogVerifactu verifactu, DateTimeOffset issuedAt)
    {
        ArgumentNullException.ThrowIfNull(verifactu);
        // Activation requires submission to be on and an activation time no later than the issue
        // time. Equal times count as active, and a null ActivatedAt never does.
        return verifactu.SubmissionEnabled && verifactu.ActivatedAt is { } activatedAt && activatedAt <= issuedAt;
    }

    public static string EncodeUriComponent(string value)
    {
        ArgumentNullException.ThrowIfNull(value);
        var builder = new StringBuilder(value.Length);
        foreach (var byteValue in Encoding.UTF8.GetBytes(value))
        {
            // Encoding works on UTF-8 bytes. Casting each byte to char means only ASCII bytes can
            // match the kept set (the same set as JavaScript's encodeURIComponent). Every other
            // byte becomes its own %XX, so "ñ" becomes "%C3%B1" and a space becomes "%20".
            var character = (char)byteValue;
            if (char.IsAsciiLetterOrDigit(character) || character is '-' or '_' or '.' or '~' or '!' or '\'' or '(' or ')' or '*')
                builder.Append(character);
            else
                builder.Append('%').Append(byteValue.ToString("X2", CultureInfo.InvariantCulture));
        }
        return builder.ToString();
    }
}
