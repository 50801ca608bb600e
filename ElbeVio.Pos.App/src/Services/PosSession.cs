using CommunityToolkit.Mvvm.ComponentModel;

namespace ElbeVio.Pos.App.Services;

/// <summary>
/// Who is signed in at the POS, and whether they may perform a privileged action.
/// Set on sign-in, cleared on sign-out.
/// </summary>
public sealed partial class PosSession : ObservableObject
{
    /// <summary>The cashier behind the POS, or null while logged out.</summary>
    [ObservableProperty]
    public partial PosUser? CurrentUser { get; private set; }

    /// <summary>Whether the signed-in user may perform <paramref name="action"/>.</summary>
    public bool Can(Core.Permissions.TpvAction action) => CurrentUser?.Can(action) ?? false;

    /// <summary>The signed-in user, or throw.</summary>
    public PosUser RequireUser() => CurrentUser ?? throw new InvalidOperationException("No hay ningún usuario identificado.");

    /// <summary>The cashier is in.</summary>
    public void SignIn(PosUser user) => CurrentUser = user;

    /// <summary>The cashier is out.</summary>
    public void SignOut() => CurrentUser = null;
}
