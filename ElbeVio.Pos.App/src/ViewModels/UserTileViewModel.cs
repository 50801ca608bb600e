using System.Linq;
using Avalonia.Media;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.Core.Contract;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>Baldosa de un usuario en la pantalla de login.</summary>
public sealed partial class UserTileViewModel : ObservableObject
{
    private readonly Action<UserTileViewModel> _select;

    public UserTileViewModel(CatalogUser user, Action<UserTileViewModel> select)
    {
        _select = select;
        User = user;
    }

    public CatalogUser User { get; }

    public string Name => User.Name;

    public string Initials => UserText.Initials(User.Name);

    public string RoleLabel => PosUser.From(User).RoleLabel;

    /// <summary>Color del avatar; si el del usuario no es un color hexadecimal válido se usa uno neutro.</summary>
    public string AvatarColor => IsHexColor(User.AvatarColor) ? User.AvatarColor : "#475569";

    /// <summary>Pincel del avatar, listo para enlazar.</summary>
    public IBrush AvatarBrush => Brush.Parse(AvatarColor);

    [ObservableProperty]
    public partial bool IsSelected { get; set; }

    [RelayCommand]
    private void Select() => _select(this);

    /// <summary>
    /// Accepts only "#RRGGBB": exactly 7 characters, a leading '#' and six hex digits; short or
    /// alpha forms fall back to the neutral color.
    /// </summary>
    internal static bool IsHexColor(string? value) =>
        value is { Length: 7 } && value[0] == '#' && value.Skip(1).All(Uri.IsHexDigit);
}
