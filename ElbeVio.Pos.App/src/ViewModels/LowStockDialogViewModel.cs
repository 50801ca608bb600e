using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Sync;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>
/// El stock del servicio (<c>docs/pos-stock.md</c> §6.3 «alerta de stock bajo»): los
/// ingredientes por debajo de su mínimo, según la última lectura del servidor.
/// A diferencia del stock agotado, esto no bloquea nada: es un aviso.
///
/// No calcula «por debajo de mínimo» en el TPV: el servidor manda la lista ya hecha
/// (<see cref="ElbeVio.Pos.Core.Contract.LowStockIngredient"/>).
///
/// El tiempo se mira por <see cref="TimeProvider"/> —la frescura del dato («actualizado
/// a las 12:16») es fecha del reloj—, nunca <c>DateTime.Now</c>.
/// </summary>
public sealed partial class LowStockDialogViewModel : DialogViewModel<bool>
{
    private readonly IStockService _stock;
    private readonly ISyncStatus _sync;
    private readonly TimeProvider _clock;

    public LowStockDialogViewModel(IStockService stock, ISyncStatus sync, TimeProvider clock)
    {
        _stock = stock;
        _sync = sync;
        _clock = clock;
        // The constructor loads straight away, so the dialog opens showing whatever the stock
        // service already holds, without waiting for a server round trip.
        Load();
    }

    public override string Title => "Stock bajo mínimo";

    public override double PanelWidth => 640;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsEmpty), nameof(CountText))]
    public partial IReadOnlyList<LowStockRowViewModel> Rows { get; private set; } = Array.Empty<LowStockRowViewModel>();

    public bool IsEmpty => Rows.Count == 0;

    public string CountText => Rows.Count == 1
        ? "1 ingrediente por debajo de su mínimo"
        : $"{Rows.Count} ingredientes por debajo de su mínimo";

    [ObservableProperty]
    public partial string FreshnessText { get; private set; } = string.Empty;

    [ObservableProperty]
    public partial bool IsStale { get; private set; }

    [ObservableProperty]
    public partial string? Problem { get; private set; }

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(RefreshCommand))]
    public partial bool IsRefreshing { get; private set; }

    /// <summary>Hay conexión con el servidor: decide el texto de frescura del dato.</summary>
    public bool IsOnline => _sync.Current.Connection == ConnectionState.Online;

    private void Load()
    {
        var view = _stock.Current;
        Rows = view.LowStock.Select(i => new LowStockRowViewModel(i)).ToList();

        var online = IsOnline;
        // With no fetch time there is no data to trust, so the dialog is always marked stale,
        // whether the till is online or not.
        if (view.LowStockFetchedAt is not { } at)
        {
            FreshnessText = online
                ? "Aún no se ha leído el stock del servidor."
                : "Sin conexión: aún no hay datos del stock.";
            IsStale = true;
            return;
        }

        var time = DisplayText.LocalTime(at, _clock);
        // The fetch instant is converted into the clock's local zone before taking the date;
        // otherwise a reading from late last night could be labelled as today near midnight.
        var localDay = TimeZoneInfo.ConvertTime(at, _clock.LocalTimeZone).Date;
        var today = _clock.GetLocalNow().Date;

        // The day and month are shown only when the reading is from an earlier local day; a
        // reading from today shows just the time, for example «las 12:16».
        var when = localDay == today
            ? $"las {time}"
            : $"el {localDay:dd/MM} a las {time}";

        FreshnessText = online ? $"Actualizado a {when}" : $"Sin conexión · último dato de {when}";
        // The data is stale only when offline; while online, the last reading counts as current.
        IsStale = !online;
    }

    private bool CanRefresh() => !IsRefreshing;

    [RelayCommand(CanExecute = nameof(CanRefresh))]
    private async Task RefreshAsync()
    {
        // Raising this flag disables the refresh command, so a second tap cannot start an
        // overlapping refresh.
        IsRefreshing = true;
        Problem = null;
        try
        {
            await _stock.RefreshAsync();
        }
        catch (PosApiException e)
        {
            Problem = $"No se pudo actualizar: {e.Message}";
        }
        finally
        {
            IsRefreshing = false;
            // The dialog reloads even after a failure, so the freshness text picks up any change
            // in connection state and keeps the last data.
            Load();
        }
    }

    [RelayCommand]
    private void Done() => Close(true);
}
