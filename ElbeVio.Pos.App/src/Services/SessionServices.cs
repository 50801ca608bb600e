using System.Globalization;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Data.Storage;
using ElbeVio.Pos.Sync;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;

namespace ElbeVio.Pos.App.Services;

/// <summary>
/// Aviso sonoro de una venta entrante del panel. Protegido: un fallo del sonido no debe
/// interrumpir el bucle de sincronización; la venta se ve igual en su pantalla.
/// </summary>
public sealed class SystemAlertSound(ILogger<SystemAlertSound> log) : IAlertSound
{
    private int _plays;

    /// <summary>Veces que se ha pedido el aviso — prueba de que el bucle ha llegado hasta aquí.</summary>
    public int Plays => Volatile.Read(ref _plays);

    public void NewOrder()
    {
        // The count goes up before the platform check, so Plays counts requests even where no
        // sound is played.
        Interlocked.Increment(ref _plays);
        if (!OperatingSystem.IsWindows()) return;
        // Segundo plano: el Beep bloquea sus ~300 ms y los avisos encadenados no pueden
        // apilarse en el hilo de la interfaz.
        _ = Task.Run(() =>
        {
            try
            {
                // Repeated inside the lambda so the Windows-only Beep calls are guarded where they
                // actually run.
                if (OperatingSystem.IsWindows())
                {
                    Console.Beep(880, 120);
                    Console.Beep(1320, 180);
                }
            }
            catch (Exception ex)
            {
                log.LogDebug(ex, "No se pudo reproducir el pitido");
            }
        });
    }
}

/// <summary>
/// Copia del ticket en curso y ticket recuperado tras un cierre inesperado.
/// Toda la disciplina de persistencia (la colocación atómica entre dos terminales
/// y las peticiones viejas que no pueden pisar el ticket de después) vive en
/// <see cref="ICartBackupStore"/>: aquí queda el ciclo de vida de la sesión.
/// </summary>
public sealed class CartBackupService(ICartBackupStore store, ILogger<CartBackupService> log)
{
    /// <summary>
    /// Las escrituras se encadenan y solo escribe la última volcada; así no corren
    /// dos a la vez ni una vieja pisa a una nueva. El reloj (<c>_version</c>) detecta las
    /// encoladas pendientes: cada cambio del ticket las invalida, y una volcada de dentro de
    /// un instante no llega a abrir ninguna transacción de la base de datos.
    /// </summary>
    private readonly Lock _gate = new();
    private Task _tail = Task.CompletedTask;
    private long _version;
    private int _recoveryDone;
    /// <summary>
    /// El ticket recuperado y el vaciado no pueden correr a la vez: el vaciado se salta
    /// a propósito la grabación del ticket recién recuperado, y con las dos marcas escritas
    /// la base de datos se quedaba sin él — justo tras un corte, cuando más falta hace.
    /// Ningún aviso empieza con el ticket sin recuperar; el siguiente lo ve ya.
    /// </summary>
    private volatile bool _ready;

    /// <summary>El ticket recuperado hasta que lo lea el aviso; luego, para siempre, la base de datos.</summary>
    public ParkedTicket? Recovered { get; private set; }

    /// <summary>Busca al arrancar el ticket que quedara de una sesión anterior. Un solo intento por proceso.</summary>
    public async Task<ParkedTicket?> RecoverOnceAsync(CancellationToken ct = default)
    {
        // Only the first caller reads the store. Every later call returns null, even if the first
        // one found a ticket.
        if (Interlocked.Exchange(ref _recoveryDone, 1) == 1) return null;
        try
        {
            Recovered = await store.RecoverToParkedAsync(ct).ConfigureAwait(false);
            return Recovered;
        }
        catch (Exception ex)
        {
            log.LogWarning(ex, "No se pudo recuperar el ticket en curso");
            return null;
        }
        finally { _ready = true; }
    }

    /// <summary>Lo lee el aviso tras el login y lo deja leído: se muestra una vez.</summary>
    public ParkedTicket? TakeRecoveredNotice()
    {
        var ticket = Recovered;
        Recovered = null;
        return ticket;
    }

    /// <summary>Guarda la copia del ticket actual, o la borra si está vacío.</summary>
    public Task Save(CartBackup backup)
    {
        // Saves made before recovery are dropped, not queued. The next change after recovery
        // writes the current ticket.
        if (!_ready) return Task.CompletedTask;
        // The version is taken before queuing, so any later Save makes this queued write a no-op.
        var version = Interlocked.Increment(ref _version);
        return TrackSave(() => Write(backup, version));
    }

    private async Task Write(CartBackup? backup, long version)
    {
        if (version != Interlocked.Read(ref _version)) return; // hay otra más reciente
        try
        {
            // A null backup or one with zero or fewer items clears the stored copy instead of
            // saving it.
            if (backup is null || backup.ItemCount <= 0) await store.ClearAsync().ConfigureAwait(false);
            else await store.SaveAsync(backup).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            log.LogWarning(ex, "No se pudo guardar la copia del ticket en curso");
        }
    }

    /// <summary>Publica al encolar la última escritura: <see cref="FlushAsync"/> la verá desde el primer momento.</summary>
    private Task TrackSave(Func<Task> save)
    {
        using (_gate.EnterScope())
        {
            // Each write starts after the previous one, whatever its outcome; Write catches its
            // own errors, so the chain never faults. Unwrap makes the tail complete when the write
            // itself finishes, not when it is merely started.
            _tail = _tail.ContinueWith(_ => save(), CancellationToken.None,
                TaskContinuationOptions.None, TaskScheduler.Default).Unwrap();
            return _tail;
        }
    }

    /// <summary>Espera a que se complete la escritura encolada (lo último que hace el cierre).</summary>
    public Task FlushAsync()
    {
        // Read under the same lock as TrackSave, so a flush always sees the most recently queued
        // write.
        using (_gate.EnterScope()) return _tail;
    }

}

/// <summary>Antigüedad del catálogo y actualización manual desde la pantalla de login.</summary>
public sealed partial class CatalogFreshness : ObservableObject, IDisposable
{
    private readonly ISyncStatus _sync;
    private readonly ICatalogService _catalog;
    private readonly ICatalogStore? _store;
    private readonly PosPreferences _preferences;
    private readonly TimeProvider _clock;
    private readonly IUiDispatcher _ui;
    private readonly ITimer _timer; // cada 30 s: el texto «carta de hace X min» envejece solo
    private DateTimeOffset? _downloadedAt; // disco: última descarga de esta base de datos, de este o de otro arranque
    private DateTimeOffset? _refreshedAt;  // memoria: última actualización manual de esta sesión

    public CatalogFreshness(ISyncStatus sync, ICatalogService catalog, PosPreferences preferences,
        TimeProvider clock, IUiDispatcher ui, ICatalogStore? store = null)
    {
        _sync = sync;
        _catalog = catalog;
        _store = store;
        _preferences = preferences;
        _clock = clock;
        _ui = ui;

        // Sync and catalog events can arrive off the UI thread, so Update and reload are posted to
        // it.
        sync.Changed += (_, _) => ui.Post(Update);
        catalog.CatalogChanged += (_, _) => ui.Post(() => _ = ReloadAsync());
        preferences.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(PosPreferences.CatalogStaleHours)) Update(); };
        _timer = clock.CreateTimer(_ => ui.Post(Update), null, TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(30));
        Update();
    }

    /// <summary>Cuándo se comprobó el catálogo por última vez, venga de donde venga.</summary>
    public DateTimeOffset? LastCheckedAt
    {
        get
        {
            DateTimeOffset? result = null;
            // La más reciente de las tres: la del estado de sincronización, la descarga guardada
            // y la actualización manual de esta sesión.
            foreach (var at in new[] { _sync.Current.CatalogCheckedAt, _downloadedAt, _refreshedAt })
                if (at is { } value && (result is null || value > result)) result = value;
            return result;
        }
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAge))]
    public partial string? AgeText { get; private set; }
    public bool HasAge => AgeText is not null;
    [ObservableProperty]
    public partial bool IsStale { get; private set; }
    /// <summary>El aviso llamativo que acompaña a «IsStale»: una carta vieja es peligrosa (precios equivocados), merece algo más que un texto.</summary>
    [ObservableProperty]
    public partial string? StaleText { get; private set; }
    [ObservableProperty]
    public partial bool IsRefreshing { get; private set; }

    /// <summary>«Carta de hace 12 min» / «Carta de hace 3 h» / «Carta de hace 2 días».</summary>
    public static string AgeLabel(TimeSpan age)
    {
        // Negative ages clamp to 0 ("Carta al día"). Examples: 90 min gives "1 h", 2879 min gives
        // "47 h", 2880 min gives "2 días".
        var minutes = Math.Max(0, (int)age.TotalMinutes);
        return minutes < 1 ? "Carta al día"
            : minutes < 60 ? string.Create(CultureInfo.InvariantCulture, $"Carta de hace {minutes} min")
            : minutes < 60 * 48 ? string.Create(CultureInfo.InvariantCulture, $"Carta de hace {minutes / 60} h")
            : string.Create(CultureInfo.InvariantCulture, $"Carta de hace {minutes / (60 * 24)} días");
    }

    /// <summary>
    /// Pide la carta al servidor. Devuelve si ha cambiado y un texto para mostrar.
    /// Los errores se normalizan igual que en el resto de la aplicación (<see cref="PosApiException"/>).
    /// </summary>
    public async Task<(bool Changed, string Message)> RefreshAsync()
    {
        // Stops overlapping refreshes from repeated taps. The flag is reset in finally, even after
        // an error.
        if (IsRefreshing) return (false, "Ya se está actualizando la carta.");
        IsRefreshing = true;
        try
        {
            // Resumes on the captured context, so the observable properties below are set there.
            var changed = await _catalog.RefreshAsync().ConfigureAwait(true);
            _refreshedAt = PosTime.LocalNow(_clock);
            if (changed) await ReloadAsync();
            Update();
            return (true, changed ? "Carta actualizada." : "La carta ya estaba al día.");
        }
        catch (PosApiException ex) { return (false, "No se pudo actualizar la carta: " + ex.Message); }
        catch (PosException ex) { return (false, "No se pudo actualizar la carta: " + ex.Message); }
        finally { IsRefreshing = false; }
    }

    public void Update()
    {
        if (LastCheckedAt is not { } checkedAt) { AgeText = null; IsStale = false; StaleText = null; return; }

        var age = _clock.GetUtcNow() - checkedAt;
        AgeText = AgeLabel(age);
        // The preference is floored at 1 hour. Because of that, a stale catalog is never labelled
        // "Carta al día".
        IsStale = age > TimeSpan.FromHours(Math.Max(1, _preferences.CatalogStaleHours));
        StaleText = IsStale
            ? "La carta no se actualiza desde hace " + AgeLabel(age)["Carta de hace ".Length..]
              + ": precios y productos pueden no ser los del panel. Comprueba la conexión y pulsa «Actualizar carta»."
            : null;
    }

    /// <summary>Lee cuándo se guardó la última descarga de la carta y recalcula la antigüedad.</summary>
    public async Task ReloadAsync()
    {
        if (_store is not null)
        {
            // A null record clears _downloadedAt, so the age falls back to the other two sources.
            try { _downloadedAt = (await _store.GetAsync())?.FetchedAt; }
            catch (Exception ex) when (ex is PosException or System.Data.Common.DbException or InvalidOperationException)
            {
                // Sin base de datos no hay descarga que leer; la comprobación en vivo sigue funcionando.
            }
        }
        // Posted because this may resume off the UI thread after the store call.
        _ui.Post(Update);
    }

    public void Dispose() => _timer.Dispose();
}
