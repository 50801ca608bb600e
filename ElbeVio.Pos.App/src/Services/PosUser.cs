using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Permissions;

namespace ElbeVio.Pos.App.Services;

/// <summary>
/// The cashier behind the POS: who is logged in, and what their role or permissions let them do.
/// </summary>
public sealed record PosUser(string Id, string Name, TpvRole? Role, string AvatarColor, IReadOnlyList<string> Permissions)
{
    /// <summary>
    /// From a catalog user. An unrecognised role leaves it unset rather than guessing a privilege.
    /// </summary>
    public static PosUser From(CatalogUser user)
    {
        ArgumentNullException.ThrowIfNull(user);
        // An unknown role leaves Role null. Can still lets a non-empty Permissions list grant
        // actions, because that list is checked before the role.
        return new PosUser(user.Id, user.Name, TpvPermissions.TryParseRole(user.Role, out var role) ? role : null, user.AvatarColor, user.Permissions);
    }

    /// <summary>Whether this user may perform <paramref name="action"/>.</summary>
    public bool Can(TpvAction action) => Permissions.Count > 0
        ? TpvPermissions.Can(Permissions, action)
        : Role is not null && TpvPermissions.Can(Role.Value, action);

    /// <summary>The role in Spanish, for the POS top bar.</summary>
    public string RoleLabel => RoleText(Role);

    /// <summary>Up to two characters for the avatar, from the name's first words.</summary>
    public string Initials => UserText.Initials(Name);

    /// <summary>A role's Spanish display name; a missing role is still a known user, named as such.</summary>
    public static string RoleText(TpvRole? role) => role switch
    {
        TpvRole.Waiter => "Camarero",
        TpvRole.Cashier => "Cajero",
        TpvRole.Manager => "Encargado",
        _ => "Usuario",
    };
}

/// <summary>Spanish for the cashier's avatar and the "not your role" line.</summary>
public static class UserText
{
    /// <summary>Up to two characters for the avatar, from the name's first words.</summary>
    public static string Initials(string name)
    {
        // A null name is treated as empty. Splitting drops blank words, so extra spaces between or
        // around words don't change the result.
        var words = (name ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // For example, "" gives "?", "Ana" gives "AN", "J" gives "J", and "Ana María López" gives
        // "AM".
        return words.Length switch
        {
            0 => "?",
            1 => words[0][..Math.Min(2, words[0].Length)].ToUpperInvariant(),
            _ => $"{words[0][0]}{words[1][0]}".ToUpperInvariant(),
        };
    }

    /// <summary>The Spanish line to show when the signed-in cashier lacks <paramref name="action"/>.</summary>
    public static string MissingPermission(TpvAction action) =>
        $"Solo un {PosUser.RoleText(TpvPermissions.RequiredRoleFor(action)).ToLowerInvariant()} (o superior) puede hacerlo.";
}
