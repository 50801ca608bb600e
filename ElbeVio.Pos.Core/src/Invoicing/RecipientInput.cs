using System.Text.RegularExpressions;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Verifactu;

namespace ElbeVio.Pos.Core.Invoicing;

/// <summary>Un defecto encontrado al revisar los datos fiscales de un cliente.</summary>
public sealed record RecipientIssue(RecipientField Field, string Message);

/// <summary>Datos fiscales del destinatario sin validar, tal y como los ha tecleado el usuario.</summary>
public sealed partial record RecipientInput
{
    /// <summary>Pais asumido cuando no se indica otro.</summary>
    public const string DefaultCountry = "España";

    /// <summary>Longitud maxima del nombre.</summary>
    public const int MaxNameLength = 120;

    /// <summary>Longitud maxima de la direccion.</summary>
    public const int MaxAddressLength = 250;

    public string? Nif { get; init; }

    public string? Name { get; init; }

    /// <summary>Vía y numero, o la calle entera.</summary>
    public string? Address { get; init; }

    public string? PostalCode { get; init; }

    public string? City { get; init; }

    /// <summary>Pais. Se asume <see cref="DefaultCountry"/> cuando no viene.</summary>
    public string Country { get; init; } = DefaultCountry;

    /// <summary>
    /// True si el pais es España: vacio o un alias reconocido. Fuera de España no se
    /// comprueba el formato del codigo postal.
    /// </summary>
    public bool IsSpain
    {
        get
        {
            // The checks compare against lowercase text without accents, so the default `"España"`
            // counts as Spain. An empty country also counts as Spain.
            var normalized = TextSearch.Normalize(Country);
            return normalized.Length == 0
                || normalized is "es" or "espana" or "spain";
        }
    }

    /// <summary>
    /// Defectos que impiden emitir una factura completa con estos datos.
    /// </summary>
    /// <remarks>
    /// Se exigen un NIF valido, el nombre, la direccion, el codigo postal y la poblacion.
    /// </remarks>
    public IReadOnlyList<RecipientIssue> Validate()
    {
        // All defects are collected rather than stopping at the first one, so the form can mark
        // every field at once.
        var issues = new List<RecipientIssue>();

        var tax = TaxIdValidator.Validate(Nif);
        if (!tax.IsValid)
            issues.Add(new RecipientIssue(RecipientField.Nif, tax.Error!));

        // The text is cleaned before checking its length, so a value of only spaces counts as
        // missing.
        if (VerifactuFormat.CleanText(Name, MaxNameLength).Length == 0)
            issues.Add(new RecipientIssue(RecipientField.Name, "Falta el nombre o la razón social del cliente"));

        if (VerifactuFormat.CleanText(Address, MaxAddressLength).Length == 0)
            issues.Add(new RecipientIssue(RecipientField.Address,
                "Falta la dirección fiscal del cliente (obligatoria en una factura completa)"));

        var postalCode = VerifactuFormat.CleanText(PostalCode, 12);
        if (postalCode.Length == 0)
            issues.Add(new RecipientIssue(RecipientField.PostalCode, "Falta el código postal"));
        else if (IsSpain && !IsSpanishPostalCode(postalCode))
            issues.Add(new RecipientIssue(RecipientField.PostalCode,
                "El código postal español son 5 cifras (01000-52999)"));

        if (VerifactuFormat.CleanText(City, 80).Length == 0)
            issues.Add(new RecipientIssue(RecipientField.City, "Falta la población"));

        return issues;
    }

    /// <summary>El destinatario ya revisado, listo para usar en una factura completa.</summary>
    /// <exception cref="PosException">Si algun dato no es valido; el mensaje es el del primer defecto.</exception>
    public InvoiceRecipient ToRecipient()
    {
        // Validation runs again on every call; `ToRecipient` does not keep an earlier result.
        var issues = Validate();
        if (issues.Count > 0)
            throw new PosException("RECIPIENT_INVALID", issues[0].Message);

        return new InvoiceRecipient
        {
            Name = VerifactuFormat.CleanText(Name, MaxNameLength),
            Nif = TaxIdValidator.Validate(Nif).Value!, // Validate ya lo ha comprobado
            Address = ComposeAddress(),
        };
    }

    /// <summary>
    /// Domicilio en una sola linea: calle, codigo postal y poblacion, y pais. Descarta las
    /// piezas vacias y une el resto con comas.
    /// </summary>
    public string ComposeAddress()
    {
        var street = VerifactuFormat.CleanText(Address, MaxAddressLength);
        // The postal code and city form a single piece, capped at 100 characters.
        var place = VerifactuFormat.CleanText(
            VerifactuFormat.CleanText(PostalCode, 12) + " " + VerifactuFormat.CleanText(City, 80), 100);
        var country = VerifactuFormat.CleanText(Country, 60);

        // Empty pieces are dropped so no stray separators appear. For example, it gives `"Calle
        // Mayor 3, 28001 Madrid, España"`.
        var composed = string.Join(", ", new[] { street, place, country }.Where(p => p.Length > 0));
        return VerifactuFormat.CleanText(composed, MaxAddressLength);
    }

    /// <summary>
    /// Crea los datos a partir de una direccion compuesta de la forma
    /// <c>"Calle, CP Ciudad[, Pais]"</c>, la inversa de <see cref="ComposeAddress"/>.
    /// </summary>
    public static RecipientInput FromOneLine(string? nif, string? name, string? oneLineAddress)
    {
        var (address, postalCode, city, country) = SplitAddress(oneLineAddress);
        return new RecipientInput
        {
            Nif = nif?.Trim(),
            Name = name?.Trim(),
            Address = address,
            PostalCode = postalCode,
            City = city,
            Country = country ?? DefaultCountry,
        };
    }

    /// <summary>
    /// Parte una direccion de una sola linea en calle, codigo postal, poblacion y pais.
    /// Sin codigo postal reconocible, todo va a la calle.
    /// </summary>
    public static (string? Street, string? PostalCode, string? City, string? Country) SplitAddress(string? oneLine)
    {
        var text = oneLine?.Trim();
        if (string.IsNullOrEmpty(text))
            return (null, null, null, null);

        // Empty pieces are removed, so `"a,,b"` yields two parts.
        var parts = text.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

        // The scan runs from the end, so the last piece that looks like a postal code wins.
        // Everything before it is the street and everything after it is the country.
        for (var index = parts.Count - 1; index >= 0; index--)
        {
            // Four or five digits are accepted so that foreign codes also split. `Validate`
            // enforces the Spanish range later.
            var match = PlacePattern().Match(parts[index]);
            if (!match.Success)
                continue;

            // La calle es cuanto queda antes de la pieza con el codigo postal; lo que va
            // detras es el pais.
            var street = string.Join(", ", parts.Take(index));
            var afterPlace = string.Join(", ", parts.Skip(index + 1));
            var city = match.Groups["city"].Value.Trim();
            return (
                street.Length == 0 ? null : street,
                match.Groups["cp"].Value,
                city.Length == 0 ? null : city,
                afterPlace.Length == 0 ? null : afterPlace);
        }

        // Codigo postal pegado a la calle sin coma delante: "Calle Mayor 3 28001 Madrid".
        var inline = InlinePlacePattern().Match(text);
        // The city must start with a non-digit. Because the street group is greedy, the last
        // five-digit run is taken as the postal code.
        if (inline.Success)
        {
            // The trailing comma is trimmed in case the text was `"Calle 3, 28001 Madrid"` with no
            // comma directly before the code.
            var street = inline.Groups["street"].Value.Trim().TrimEnd(',');
            return (
                street.Length == 0 ? null : street,
                inline.Groups["cp"].Value,
                inline.Groups["city"].Value.Trim(),
                null);
        }

        // When no postal code is found, city and country stay null. `FromOneLine` then falls back
        // to `DefaultCountry`.
        return (text, null, null, null); // sin codigo ni municipio: todo a la direccion
    }

    /// <summary>Una pieza con un código postal y, opcionalmente, un municipio detrás.</summary>
    [GeneratedRegex(@"\A(?<cp>[0-9]{4,5})(?:\s+(?<city>.+))?\z")]
    private static partial Regex PlacePattern();

    /// <summary>
    /// La calle, un código postal de 5 cifras y el municipio, separados por espacios.
    /// </summary>
    [GeneratedRegex(@"\A(?<street>.*\S)\s+(?<cp>[0-9]{5})\s+(?<city>[^0-9].*)\z")]
    private static partial Regex InlinePlacePattern();

    /// <summary>Codigo postal español: 5 cifras, de 01000 a 52999.</summary>
    private static bool IsSpanishPostalCode(string value)
    {
        // The first two digits are the province, 01 to 52. For example, `"00123"` and `"53000"`
        // are rejected.
        if (value.Length != 5 || !value.All(char.IsAsciiDigit))
            return false;
        var province = (value[0] - '0') * 10 + (value[1] - '0');
        return province is >= 1 and <= 52;
    }
}
