/*
 * Holds the outcome of checking a tax identifier: success carries kind, value and optional
 * country; failure carries only an error message.
 */
namespace ElbeVio.Pos.Core.Invoicing;

/// <summary>Resultado de validar un identificador fiscal espanol.</summary>
public sealed record TaxIdResult(
    bool IsValid,
    TaxIdKind? Kind,
    string? Value,
    string? Country,
    string? Error)
{
    public static TaxIdResult Ok(TaxIdKind kind, string value, string? country = null) =>
        new(true, kind, value, country, null);

    /// <summary>
    /// Kind and Value are null here, so read them only when IsValid is true.
    /// </summary>
    public static TaxIdResult Fail(string error) => new(false, null, null, null, error);
}
