using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.App.Services;

/// <summary>
/// The pure decisions about a product — what it costs right now, whether it can be sold, whether
/// it goes to the kitchen, which modifier selections are legal — with nothing to act on.
/// </summary>
/// <remarks>
/// Deliberately static and stateless: all of them take their inputs rather than reading app
/// services (the clock included).
/// </remarks>
public static class ProductRules
{
    /// <summary>
    /// Whether an item routed this way has any work for the kitchen.
    /// </summary>
    public static bool GoesToKitchen(string? kdsRouting) =>
        string.Equals(kdsRouting, "KITCHEN", StringComparison.OrdinalIgnoreCase)
        || string.Equals(kdsRouting, "BOTH", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Whether at least one of a ticket's lines is routed to the kitchen.
    /// </summary>
    public static bool NeedsKitchen(IEnumerable<string?> kdsRoutings) => kdsRoutings.Any(GoesToKitchen);

    /// <summary>
    /// What one thing costs at <paramref name="clock"/>'s minute: the offer price while the product
    /// is on offer, otherwise the price of the first schedule in force, otherwise the listed price.
    /// </summary>
    public static long UnitPriceCents(CatalogProduct product, LocalClock clock)
    {
        ArgumentNullException.ThrowIfNull(product);
        // The offer price applies only when the product is on offer and has an offer price.
        // Otherwise the first matching schedule row in list order wins, whatever its Type.
        return product.IsOffer
            && product.OfferPriceCents is { } offer
            ? offer
            : product.Schedules.FirstOrDefault(s => Matches(s, clock))?.PriceCents ?? product.PriceCents;
    }

    /// <summary>
    /// Whether the product is within one of its availability windows at this minute. A product
    /// with no availability windows is always available.
    /// </summary>
    public static bool IsWithinAvailability(CatalogProduct product, LocalClock clock)
    {
        ArgumentNullException.ThrowIfNull(product);
        // Type is compared case-sensitively. Rows of any other type never restrict a sale.
        var windows = product.Schedules.Where(s => string.Equals(s.Type, "AVAILABILITY", StringComparison.Ordinal)).ToList();
        return windows.Count == 0 || windows.Any(s => Matches(s, clock));
    }

    /// <summary>
    /// The label on a tile that cannot be sold, or null if it can. Sold out comes first, then
    /// switched off, then outside its hours.
    /// </summary>
    public static string? UnavailableReason(CatalogProduct product, LocalClock clock)
    {
        ArgumentNullException.ThrowIfNull(product);
        // The checks run in this order so a sold-out item shows "Agotado" even when it is also
        // switched off or out of hours.
        if (product.IsSoldOut)
        {
            return "Agotado";
        }
        if (!product.IsAvailable)
        {
            return "No disponible";
        }
        return IsWithinAvailability(product, clock) ? null : "Fuera de horario";
    }

    /// <summary>Whether one dated row is in force at this minute.</summary>
    public static bool Matches(ProductSchedule schedule, LocalClock clock)
    {
        ArgumentNullException.ThrowIfNull(schedule);
        // Days uses the same numbering as LocalClock.Day, where Sunday is 0.
        if (!schedule.Days.Contains(clock.Day))
        {
            return false;
        }
        // Both ends are inclusive, so 08:00–11:00 covers minutes 480 through 660 and 11:00 itself
        // still matches. A row with an unreadable time never matches.
        return ToMinutes(schedule.StartTime) is { } a && ToMinutes(schedule.EndTime) is { } b
            && clock.Minutes >= a && clock.Minutes <= b;
    }

    // "HH:mm" → minutes; null when the value is empty or unreadable.
    private static int? ToMinutes(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }
        var parts = value.Trim().Split(':');
        // "9:05" and "09:05" are accepted. "9:5", "24:00" and "+9:05" are rejected, because
        // NumberStyles.None allows no sign or spaces. The latest time is 23:59, which is 1439.
        if (parts.Length != 2 || parts[1].Length != 2 || parts[0].Length is < 1 or > 2
            || !int.TryParse(parts[0], System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var hours)
            || !int.TryParse(parts[1], System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var minutes)
            || hours > 23 || minutes > 59)
        {
            return null;
        }
        return hours * 60 + minutes;
    }

    /// <summary>
    /// The modifier groups that apply to one product, in their sort order. A group with no
    /// available modifier is dropped — a required one would otherwise block the sale entirely.
    /// </summary>
    public static IReadOnlyList<CatalogModifierGroup> GroupsFor(CatalogResponse catalog, string productId)
    {
        ArgumentNullException.ThrowIfNull(catalog);
        // Groups are matched to the product by exact, ordinal ProductId.
        return catalog.ModifierGroups
            .Where(g => string.Equals(g.ProductId, productId, StringComparison.Ordinal) && g.Modifiers.Any(m => m.IsAvailable))
            .OrderBy(g => g.SortOrder)
            .ToList();
    }

    /// <summary>
    /// The minimum number of selections a group asks for. A required group asks for at least one.
    /// </summary>
    public static int RequiredMin(CatalogModifierGroup group)
    {
        ArgumentNullException.ThrowIfNull(group);
        // Negative minimums clamp to 0. A required group with a minimum of 0 asks for 1; with a
        // minimum of 3 it asks for 3.
        return group.Required ? Math.Max(1, group.MinSelections) : Math.Max(0, group.MinSelections);
    }

    /// <summary>The number of selections a group allows — 0 means "unbounded", not zero choices.</summary>
    public static int Max(CatalogModifierGroup group)
    {
        ArgumentNullException.ThrowIfNull(group);
        // A negative maximum also becomes 0, which means unbounded.
        return Math.Max(0, group.MaxSelections);
    }

    /// <summary>
    /// Why a group's current selection is not a legal one, or null when it is.
    /// </summary>
    public static string? SelectionError(CatalogModifierGroup group, int count)
    {
        ArgumentNullException.ThrowIfNull(group);
        // The raw minimum still binds optional groups. With a minimum of 2, a count of 0 passes
        // but 1 gives an error.
        var min = Math.Max(0, group.MinSelections);
        var max = Max(group);
        var required = group.Required ? RequiredMin(group) : 0;
        if (count < required)
        {
            return required == 1 ? $"Elige una opción en «{group.Name}»" : $"Elige al menos {required} en «{group.Name}»";
        }
        // A maximum of 0 skips the upper bound.
        if (max > 0 && count > max)
        {
            return $"Como máximo {max} en «{group.Name}»";
        }
        return count > 0 && count < min ? $"Elige al menos {min} en «{group.Name}»" : null;
    }
}
