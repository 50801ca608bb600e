/*
 * Keeps the shell's bindable state in step with navigation, the signed-in session, sync status and
 * the WhatsApp notice. The navigation service's Navigated event sets CurrentPage, and changes to
 * CurrentPage raise change notifications for the visibility and section flags. Session changes
 * refresh nav visibility and may start a server-orders load. A sync snapshot reporting Revoked
 * signs the user out and sends the app to pairing, unless it is already on pairing or startup.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ElbeVio.Pos.App.Navigation;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.Sync;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>
/// Shell ViewModel. Owns the current page, the overlay host and the status bar, and exposes the
/// flags the XAML binds for navigation highlight and visibility.
/// </summary>
public sealed partial class MainWindowViewModel : ViewModelBase
{
    private readonly INavigationService _navigation;
    private readonly PosSession _session;

    /// <summary>
    /// Every flag derived from CurrentPage is listed here; a new section flag left out would not
    /// refresh in the XAML when the page changes.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsNavVisible), nameof(IsWhatsappNoticeVisible),
        nameof(IsSale), nameof(IsTables), nameof(IsServerOrders), nameof(IsTickets), nameof(IsCash), nameof(IsSettings))]
    private ViewModelBase? currentPage;

    public MainWindowViewModel(INavigationService navigation, OverlayHost overlay,
        StatusBarViewModel statusBar, PosSession session, ISyncStatus sync, IUiDispatcher ui,
        ServerOrdersViewModel orders, WhatsappNoticeViewModel whatsappNotice)
    {
        _navigation = navigation;
        _session = session;
        Overlay = overlay;
        StatusBar = statusBar;
        Orders = orders;
        WhatsappNotice = whatsappNotice;
        // HasNotice lives on another object, so its changes must be forwarded for
        // IsWhatsappNoticeVisible to update.
        whatsappNotice.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(WhatsappNoticeViewModel.HasNotice))
                OnPropertyChanged(nameof(IsWhatsappNoticeVisible));
        };

        // Seeds the page before subscribing, so the shell shows whatever the navigation service
        // already holds.
        CurrentPage = navigation.Current;
        navigation.Navigated += (_, vm) => CurrentPage = vm;

        session.PropertyChanged += (_, _) =>
        {
            OnPropertyChanged(nameof(IsNavVisible));
            OnPropertyChanged(nameof(IsWhatsappNoticeVisible));
            // Loads orders only with a signed-in user, online and not busy, so repeated session
            // notifications do not start overlapping loads.
            if (session.CurrentUser is not null && orders.IsOnline && !orders.IsBusy)
                _ = orders.LoadAsync();
        };

        // The snapshot is handled through the UI dispatcher, because the handler changes the page
        // and the session.
        sync.Changed += (_, snapshot) => ui.Post(() => OnSyncChanged(snapshot));
    }

    public ServerOrdersViewModel Orders { get; }
    public WhatsappNoticeViewModel WhatsappNotice { get; }
    public bool IsWhatsappNoticeVisible => IsNavVisible && WhatsappNotice.HasNotice;

    public string Title => "ElbeVio POS";
    public OverlayHost Overlay { get; }
    public StatusBarViewModel StatusBar { get; }

    /// <summary>
    /// Nav shows only on section pages with a signed-in user; login or pairing pages hide it.
    /// </summary>
    public bool IsNavVisible => CurrentPage is ISectionPage && _session.CurrentUser is not null;
    private PosSection? Section => (CurrentPage as ISectionPage)?.Section;
    public bool IsSale => Section == PosSection.Sale;
    public bool IsTables => Section == PosSection.Tables;
    public bool IsServerOrders => Section == PosSection.ServerOrders;
    public bool IsTickets => Section == PosSection.Tickets;
    public bool IsCash => Section == PosSection.Cash;
    public bool IsSettings => Section == PosSection.Settings;

    [RelayCommand]
    private void GoSale() => _navigation.NavigateTo<SaleViewModel>();

    [RelayCommand]
    private void GoTables() => _navigation.NavigateTo<TablesViewModel>();

    [RelayCommand]
    private void GoServerOrders() => _navigation.NavigateTo<ServerOrdersViewModel>();

    [RelayCommand]
    private void GoTickets() => _navigation.NavigateTo<TicketsViewModel>();

    [RelayCommand]
    private void GoCash() => _navigation.NavigateTo<CashViewModel>();

    [RelayCommand]
    private void GoSettings() => _navigation.NavigateTo<SettingsViewModel>();

    [RelayCommand]
    private void SwitchUser()
    {
        // With nobody signed in there is nothing to switch, so the login page is not pushed again.
        if (_session.CurrentUser is null)
            return;

        _session.SignOut();
        _navigation.NavigateTo<LoginViewModel>();
    }

    private void OnSyncChanged(SyncSnapshot snapshot)
    {
        if (snapshot.Connection != ConnectionState.Revoked)
            return;

        ViewModelBase page = CurrentPage!;
        // Pairing and startup are skipped so that a repeated Revoked snapshot does not navigate
        // again or overwrite the notice.
        if (page is PairingViewModel or StartupViewModel)
            return;

        _session.SignOut();
        var pairing = _navigation.NavigateTo<PairingViewModel>();
        pairing.Notice = "El panel ha revocado este equipo. Vuelve a emparejarlo con un código nuevo.";
    }
}
