/*
 * Immutable records describe a restaurant, its categories and its products, with each product's
 * schedule entries embedded in it. A product points to its category only by the CategoryId string,
 * and no link is checked here. Required members must be set when an instance is built. Being
 * records, two instances with the same values compare equal.
 */
namespace ElbeVio.Pos.Core.Contract;

public sealed record CatalogRestaurant
{
    public required string Id { get; init; }
    public required string Name { get; init; }
    public string? LegalName { get; init; }
    public string? Cif { get; init; }
    public string? Address { get; init; }
    public required string Timezone { get; init; }
    public string? LogoUrl { get; init; }
    public required CatalogVerifactu Verifactu { get; init; }
}

public sealed record CatalogCategory
{
    public required string Id { get; init; }
    public required string Name { get; init; }
    public string? Color { get; init; }
    public string? ImageUrl { get; init; }
    public int SortOrder { get; init; }
    public bool IsVisible { get; init; }
}

public sealed record ProductSchedule
{
    public required string Id { get; init; }
    public required string Type { get; init; }
    /// <summary>
    /// Defaults to an empty array, so an unset list reads as empty rather than null.
    /// </summary>
    public IReadOnlyList<int> Days { get; init; } = Array.Empty<int>();
    public required string StartTime { get; init; }
    public required string EndTime { get; init; }
    /// <summary>
    /// Null means this schedule entry carries no price of its own.
    /// </summary>
    public long? PriceCents { get; init; }
}

public sealed record CatalogProduct
{
    public required string Id { get; init; }
    public required string CategoryId { get; init; }
    public required string Name { get; init; }
    public string? Description { get; init; }
    /// <summary>
    /// Amounts are whole cents in a long, so 1250 means 12.50 and no fractional rounding occurs.
    /// </summary>
    public required long PriceCents { get; init; }
    public long? OfferPriceCents { get; init; }
    public bool IsOffer { get; init; }
    public required double TaxRate { get; init; }
    public bool IsAvailable { get; init; }
    public bool IsSoldOut { get; init; }
    public required string KdsRouting { get; init; }
    public string? ImageUrl { get; init; }
    public int SortOrder { get; init; }
    public IReadOnlyList<string> Allergens { get; init; } = Array.Empty<string>();
    /// <summary>
    /// Kept as raw strings, and no format is checked by this record.
    /// </summary>
    public string? AvailableFrom { get; init; }
    public string? AvailableUntil { get; init; }
    public IReadOnlyList<int> AvailableDays { get; init; } = Array.Empty<int>();
    /// <summary>
    /// Defaults to empty, like the other lists in these records.
    /// </summary>
    public IReadOnlyList<ProductSchedule> Schedules { get; init; } = Array.Empty<ProductSchedule>();
    public bool IsCombo { get; init; }
    public bool IsBestSeller { get; init; }
}
