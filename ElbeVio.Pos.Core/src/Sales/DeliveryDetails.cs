/*
 * Validates a delivery order's customer name, phone and address fields, and formats the address
 * for printing or for a trimmed input record. Validate checks every field and collects at most one
 * issue per field, so the caller gets all problems at once. OneLine and ToInput both run values
 * through Clean, so blank fields are dropped or become null the same way in both.
 */
using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Core.Sales;

public sealed record DeliveryIssue(DeliveryField Field, string Message);

/// <summary>
/// Los datos de entrega a domicilio con la validación que la cocina necesita:
/// un repartidor no sale de casa sin dirección ni teléfono fiables.
/// </summary>
public sealed record DeliveryDetails
{
    public string? Address { get; init; }
    public string? PostalCode { get; init; }
    public string? City { get; init; }
    public string? Province { get; init; }
    public string? Notes { get; init; }

    public const int MaxName = 120;
    public const int MaxPhone = 40;
    public const int MaxAddress = 250;
    public const int MaxPostalCode = 20;
    public const int MaxPlace = 100;
    public const int MaxNotes = 500;
    public const int MaxOneLine = 300; // longitud máxima de la dirección en una línea

    /// <summary>
    /// Name and phone come separately from the address record. A null delivery yields the address,
    /// postal code and place issues together. Lengths are measured after trimming.
    /// </summary>
    public static IReadOnlyList<DeliveryIssue> Validate(string? name, string? phone, DeliveryDetails? delivery)
    {
        var issues = new List<DeliveryIssue>();
        // Only ASCII digits count, so "+34 600-11" has 7 digits and passes the 6-digit minimum
        // whatever separators it contains.
        var phoneDigits = (phone ?? string.Empty).Count(char.IsAsciiDigit);

        if (string.IsNullOrWhiteSpace(name))
            issues.Add(new DeliveryIssue(DeliveryField.Name, "Falta el nombre del cliente."));
        else if (name.Trim().Length > MaxName)
            issues.Add(new DeliveryIssue(DeliveryField.Name, $"El nombre admite {MaxName} caracteres como mucho."));

        if (string.IsNullOrWhiteSpace(phone))
            issues.Add(new DeliveryIssue(DeliveryField.Phone, "Falta el teléfono del cliente."));
        else if (phoneDigits < 6 || phone.Trim().Length > MaxPhone)
            issues.Add(new DeliveryIssue(DeliveryField.Phone, "El teléfono no parece válido."));

        if (string.IsNullOrWhiteSpace(delivery?.Address))
            issues.Add(new DeliveryIssue(DeliveryField.Address, "Falta la dirección de entrega."));
        else if (delivery.Address.Trim().Length > MaxAddress)
            issues.Add(new DeliveryIssue(DeliveryField.Address, $"La dirección admite {MaxAddress} caracteres como mucho."));

        if (string.IsNullOrWhiteSpace(delivery?.PostalCode))
            issues.Add(new DeliveryIssue(DeliveryField.PostalCode, "Falta el código postal."));
        else if (delivery.PostalCode.Trim().Length > MaxPostalCode)
            issues.Add(new DeliveryIssue(DeliveryField.PostalCode, "El código postal no es válido."));

        // Either city or province is enough. In the length check a missing side compares as null,
        // which is never greater, so only a present value can be too long.
        if (string.IsNullOrWhiteSpace(delivery?.City) && string.IsNullOrWhiteSpace(delivery?.Province))
            issues.Add(new DeliveryIssue(DeliveryField.Place, "Falta la ciudad o la provincia."));
        else if (delivery?.City?.Trim().Length > MaxPlace || delivery?.Province?.Trim().Length > MaxPlace)
            issues.Add(new DeliveryIssue(DeliveryField.Place, $"Ciudad y provincia admiten {MaxPlace} caracteres como mucho."));

        return issues;
    }

    /// <summary>Dirección en una línea para impresos y etiquetas: dirección + CP + ciudad + provincia.</summary>
    public string OneLine()
    {
        var city = Clean(City);
        var province = Clean(Province);
        // The comparison ignores case, so "Madrid" and "madrid" print only once.
        if (city is not null && province is not null && string.Equals(city, province, StringComparison.OrdinalIgnoreCase))
            province = null; // no repetir cuando ciudad y provincia coinciden

        // Example: Address "Calle Mayor 1", PostalCode "28013", City and Province "Madrid" give
        // "Calle Mayor 1, 28013 Madrid".
        var place = string.Join(' ', new[] { Clean(PostalCode), city }.Where(p => p is not null));
        var joined = string.Join(", ", new[] { Clean(Address), place.Length == 0 ? null : place, province }.Where(p => p is not null));

        // The cut is a hard character cut at MaxOneLine, so it can land mid-word.
        return joined.Length <= MaxOneLine ? joined : joined[..MaxOneLine];
    }

    /// <summary>
    /// Address is never null here: a blank address becomes an empty string, while the other blank
    /// fields become null.
    /// </summary>
    public DeliveryInput ToInput() => new()
    {
        Address = Clean(Address) ?? string.Empty,
        PostalCode = Clean(PostalCode),
        City = Clean(City),
        Province = Clean(Province),
        Notes = Clean(Notes),
    };

    /// <summary>
    /// A null, empty or whitespace-only value becomes null, and anything else is returned trimmed.
    /// </summary>
    private static string? Clean(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
