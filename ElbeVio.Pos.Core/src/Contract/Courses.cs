using System.Globalization;

namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Course numbering (<c>cursos</c>) for stepped service: each account line may be
/// tagged with the round it starts with — 1 = primeros/starters, 2 =
/// segundos/mains, 3 = postres/desserts. Any other positive round is legal;
/// the helpers below just give it no colloquial name.
/// </summary>
public static class Courses
{
    /// <summary>Primeros / starters.</summary>
    public const int First = 1;
    /// <summary>Segundos / mains.</summary>
    public const int Second = 2;
    /// <summary>Postres / desserts.</summary>
    public const int Dessert = 3;

    /// <summary>Plural colloquial name ("Primeros", "Segundos", "Postres", else "Pase N").</summary>
    public static string Plural(int course) => course switch
    {
        First => "Primeros",
        Second => "Segundos",
        Dessert => "Postres",
        _ => $"Pase {course}",
    };

    /// <summary>Short label for per-line chips ("1.º", "2.º", "Postre", else the number).</summary>
    public static string Short(int course) => course switch
    {
        First => "1.º",
        Second => "2.º",
        Dessert => "Postre",
        _ => course.ToString(CultureInfo.InvariantCulture),
    };
}
