namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// A modifier flavouring one ordered line: just the catalogue modifier id.
/// </summary>
public sealed record AccountLineModifierInput
{
    /// <summary>
    /// Only the id is carried. Price and name are not part of the input.
    /// </summary>
    public required string ModifierId { get; init; }
}

/// <summary>
/// A line to add when opening or editing an account: which product, how many,
/// optional modifiers for that product, an optional free-text kitchen note,
/// and optionally the course (round) it starts with — 1 = primeros,
/// 2 = segundos, 3 = postres, any positive number legal
/// (<see cref="Courses"/>; null = no course).
/// </summary>
public sealed record AccountLineInput
{
    public required string ProductId { get; init; }
    public required int Quantity { get; init; }
    /// <summary>
    /// Defaults to an empty list, so an unset Modifiers is never null.
    /// </summary>
    public IReadOnlyList<AccountLineModifierInput> Modifiers { get; init; } =
        Array.Empty<AccountLineModifierInput>();
    /// <summary>
    /// Free-text note for the kitchen about this line only.
    /// </summary>
    public string? Notes { get; init; }

    /// <summary>Course (round): 1 starter/<c>Courses.First</c>, 2 main/<c>Courses.Second</c>,
    /// 3 dessert/<c>Courses.Dessert</c> — then any positive number. Null means
    /// no course.</summary>
    public int? Course { get; init; }
}
