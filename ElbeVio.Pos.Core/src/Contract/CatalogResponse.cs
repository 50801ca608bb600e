/*
 * Records that mirror the backoffice catalog payload: restaurant, terminal, menu collections,
 * rooms, tables, users and settings, with kitchen and receipt settings nested under
 * CatalogSettings. Members marked required must be set in every object initializer, while the
 * collections fall back to empty lists.
 */
namespace ElbeVio.Pos.Core.Contract;

/// <summary>POJO espejo de <c>CatalogKitchenSettingsDTO</c> (backoffice).</summary>
public sealed record CatalogKitchenSettings
{
    public bool AutoPrint { get; init; }
    public int Copies { get; init; }
    public required string Template { get; init; }
    public bool ShowPrices { get; init; }
}

/// <summary>POJO espejo de <c>CatalogSettingsDTO</c>.</summary>
public sealed record CatalogSettings
{
    public required string Currency { get; init; }
    public required CatalogReceiptSettings Receipt { get; init; }
    public required CatalogKitchenSettings Kitchen { get; init; }
}

/// <summary>
/// POJO espejo de <c>CatalogResponse</c>.
/// Las colecciones valen vacías si no se informan.
/// </summary>
public sealed record CatalogResponse
{
    public required CatalogRestaurant Restaurant { get; init; }
    public required PosTerminal Terminal { get; init; }
    /// <summary>
    /// Each collection starts as an empty list, so when a list is not set, callers can still
    /// iterate it without a null check.
    /// </summary>
    public IReadOnlyList<CatalogCategory> Categories { get; init; } = [];
    public IReadOnlyList<CatalogProduct> Products { get; init; } = [];
    public IReadOnlyList<CatalogModifierGroup> ModifierGroups { get; init; } = [];
    public IReadOnlyList<CatalogRoom> Rooms { get; init; } = [];
    public IReadOnlyList<CatalogTable> Tables { get; init; } = [];
    public IReadOnlyList<CatalogUser> Users { get; init; } = [];
    public required CatalogSettings Settings { get; init; }
    /// <summary>
    /// Nullable, so the catalog may carry no version number.
    /// </summary>
    public int? Version { get; init; }
    public required DateTimeOffset GeneratedAt { get; init; }
}
