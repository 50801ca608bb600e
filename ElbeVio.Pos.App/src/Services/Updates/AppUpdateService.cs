using System;
using System.ComponentModel.Design;
using System.Data.Common;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ElbeVio.Pos.App.ViewModels;
using ElbeVio.Pos.Data.Storage;
using CommunityToolkit.Mvvm;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Velopack;

namespace ElbeVio.Pos.App.Services.Updates;

/// <summary>
/// Servicio de actualización del POS.
///
/// Ciclo: en arranque (tras un retardo, o ya, según <see cref="PosUpdateOptions.InitialDelaySeconds"/>) y después cada
/// <see cref="PosUpdateOptions.CheckIntervalHours"/> horas comprueba el feed y, si hay versión nueva, la descarga en
/// segundo plano y la deja lista. La instalación ocurre al reiniciar: o se aplica YA (lanza el actualizador y cierra
/// esta copia) o se deja instalar sola al cerrar. Reglas:
/// <list type="bullet">
///   <item><description><b>Nunca se interrumpe una venta:</b> la aplicación se difiere a que no haya ninguna
///   operación en curso (<see cref="UpdateSafetyGate"/>).</description></item>
///   <item><description><b>No se instala al cerrar si hay ventas sin subir</b>: se reintenta a la próxima.</description></item>
///   <item><description><b>Copias que no usan el instalador</b> (portables, desarrollo) no se actualizan solas: se
///   avisa y se manda al instalador (<see cref="UpdatePhase.Unavailable"/>).</description></item>
/// </list>
/// </summary>
public sealed partial class AppUpdateService : BackgroundService
{
    /// <summary>
    /// Only the first Apply call acts, because _applied is exchanged to 1; a failed launch resets
    /// it to 0, so a later call can retry.
    /// </summary>
    private readonly IUpdateBackend _backend;
    private readonly UpdateSettingsStore _settings;
    private readonly PosUpdateOptions _options;
    private readonly ServerAddress _server;
    private readonly UpdateSafetyGate _gate;
    private readonly IOutboxStatus _outbox;
    private readonly IAppLifetime _lifetime;
    private readonly TimeProvider _clock;
    private readonly ILogger<AppUpdateService> _logger;
    /// <summary>
    /// Serializes CheckAsync, so the background loop and a manual check never download at the same
    /// time.
    /// </summary>
    private readonly SemaphoreSlim _checkLock = new(1, 1);
    private readonly Lock _stateLock = new();

    /// <summary>
    /// Replaced only inside Set under _stateLock; readers take the whole record, so they never see
    /// a half-changed state.
    /// </summary>
    private UpdateSnapshot _current = UpdateSnapshot.Initial;
    /// <summary>
    /// Set after a finished download, or taken from the backend's pending copy; once set it is
    /// never cleared, so later failed checks still report Ready.
    /// </summary>
    private UpdateCandidate? _ready;
    private int _applied; // 1 = ya se ha instalado (reinicio aplicado o al cerrar): no repetir

    /// <summary>Cada cuánto se re-evalúa la puerta de seguridad cuando está armado "instalar al cerrar la caja".</summary>
    public TimeSpan ArmedPollInterval { get; set; } = TimeSpan.FromSeconds(30);

    /// <summary>
    /// appOptions is the only argument checked for null, because its Updates member is read right
    /// away.
    /// </summary>
    public AppUpdateService(IUpdateBackend backend, UpdateSettingsStore settings, PosAppOptions appOptions,
        ServerAddress server, UpdateSafetyGate gate, IOutboxStatus outbox, IAppLifetime lifetime,
        TimeProvider clock, ILogger<AppUpdateService> logger)
    {
        ArgumentNullException.ThrowIfNull(appOptions);
        _backend = backend;
        _settings = settings;
        _options = appOptions.Updates;
        _server = server;
        _gate = gate;
        _outbox = outbox;
        _lifetime = lifetime;
        _clock = clock;
        _logger = logger;
    }

    /// <summary>Última foto del estado (puede consultarse en cualquier momento).</summary>
    public UpdateSnapshot Current
    {
        get { lock (_stateLock) return _current; }
    }

    public event EventHandler<UpdateSnapshot>? Changed;

    /// <summary>
    /// Si esta copia se puede actualizar sola (la feature está activada y es una instalación). Las copias
    /// portables o de desarrollo devuelven false: ni comprueban ni aplican.
    /// Tolerante a fallos por si la comprobación de instalación revienta.
    /// </summary>
    public bool IsAvailable
        => _options.Enabled && SafeIsInstalled();

    /// <summary>Feed efectivo actual, según la configuración y el servidor actual.</summary>
    public UpdateFeed ResolveFeed() => _settings.Resolve(_options, _server.Current);

    /// <summary>
    /// Comprueba el feed y, si hay una versión nueva, la descarga en segundo plano. No reinicia nada: deja la versión
    /// lista y es el operador (o el ciclo automático) quien decide cuándo se aplica. No lanza excepciones: los fallos
    /// se reflejan en el estado (<see cref="UpdatePhase.Failed"/>) y en el log.
    /// </summary>
    public async Task<UpdateSnapshot> CheckAsync(CancellationToken ct = default)
    {
        var feed = ResolveFeed();
        // Checked before taking _checkLock, so copies without the installer never wait on the
        // semaphore or touch the backend.
        if (!IsAvailable)
            return Set(s => s with
            {
                Phase = UpdatePhase.Unavailable,
                Feed = feed,
                Message = !_options.Enabled
                    ? "Actualizaciones automáticas desactivadas en la configuración de este equipo."
                    : "Esta copia no está instalada (portable o de desarrollo): no se actualiza sola. Usa el instalador ElbeVio-POS-Setup.exe.",
            });

        // The token only cancels the wait; once the lock is taken, the finally block always
        // releases it.
        await _checkLock.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // Si ya se descargó una versión, no repetir la descarga: solo re-anunciarla.
            if (_ready is null && _backend.GetPending(feed) is { } pending)
            {
                // A version already downloaded in an earlier run is reused, and Ready is reported
                // without checking the feed again.
                _ready = pending;
                return Set(s => s with
                {
                    Phase = UpdatePhase.Ready,
                    AvailableVersion = pending.Version,
                    NotesMarkdown = pending.NotesMarkdown,
                    Progress = 100,
                    Message = null,
                    Feed = feed,
                });
            }

            Set(s => s with { Phase = UpdatePhase.Checking, Message = null, Feed = feed });
            var candidate = await _backend.CheckAsync(feed, ct).ConfigureAwait(false);
            var now = _clock.GetUtcNow();

            // A null candidate means nothing newer; a version already downloaded stays Ready
            // instead of changing to UpToDate.
            if (candidate is null)
                return Set(s => s with
                {
                    Phase = _ready is null ? UpdatePhase.UpToDate : UpdatePhase.Ready,
                    LastCheckedAt = now,
                });

            // If the same version is found again it is not downloaded again.
            if (_ready is not null && _ready.Version == candidate.Version)
                return Set(s => s with { Phase = UpdatePhase.Ready, LastCheckedAt = now });

            LogFound(_logger, candidate.Version, feed.Url);

            Set(s => s with
            {
                Phase = UpdatePhase.Downloading,
                AvailableVersion = candidate.Version,
                NotesMarkdown = candidate.NotesMarkdown,
                Progress = 0,
                LastCheckedAt = now,
            });
            // Progress is clamped to 0..100, so a backend that reports outside that range cannot
            // push the UI past its limits.
            await _backend.DownloadAsync(feed, candidate,
                p => Set(s => s with { Progress = Math.Clamp(p, 0, 100) }), ct).ConfigureAwait(false);

            // _ready is set only after a full download; a cancelled or failed download leaves the
            // earlier value.
            _ready = candidate;
            LogDownloaded(_logger, candidate.Version);
            return Set(s => s with { Phase = UpdatePhase.Ready, Progress = 100 });
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { return Current; }
        catch (Exception ex)
        {
            // Only cancellation that comes from ct is passed over quietly; any other exception,
            // including a cancellation from inside the backend, lands here and is shown as a
            // failure.
            LogCheckFailed(_logger, ex, feed.Url);
            // Si ya había una versión lista de antes, mantenerla lista; si no, error.
            var readyVersion = _ready?.Version;
            // A failure keeps an earlier ready version in Ready state, so a feed that cannot be
            // reached never hides an update that is already downloaded.
            return Set(s => s with
            {
                Phase = readyVersion is null ? UpdatePhase.Failed : UpdatePhase.Ready,
                AvailableVersion = readyVersion ?? s.AvailableVersion,
                LastCheckedAt = _clock.GetUtcNow(),
                Message = $"No se pudo comprobar en {feed.Url}: {ex.Message}",
            });
        }
        finally { _checkLock.Release(); }
    }

    /// <summary>
    /// La puerta de seguridad evaluada al instante. La UI la usa para mostrar por qué se difiere.
    /// </summary>
    public Task<UpdateBlockers> GetBlockersAsync(bool requireCashClosed = false, CancellationToken ct = default)
        => _gate.EvaluateAsync(requireCashClosed, ct);

    /// <summary>
    /// Aplica la versión descargada YA: lanza el actualizador (que sustituye y reinicia cuando este proceso libere
    /// los ficheros) y cierra esta copia. Revalida la puerta antes.
    /// </summary>
    public async Task<UpdateApplyResult> ApplyNowAsync(CancellationToken ct = default)
    {
        // Copied to a local first, so the null check and Apply both use the same candidate.
        var ready = _ready;
        if (ready is null)
            return new UpdateApplyResult(false, null, "No hay ninguna actualización descargada.");

        var blockers = await _gate.EvaluateAsync(requireCashClosed: false, ct).ConfigureAwait(false);
        // When the gate is closed, Reasons[0] is used as the message; this relies on CanApply
        // being false only when at least one reason is given.
        if (!blockers.CanApply)
            return new UpdateApplyResult(false, blockers, blockers.Reasons[0]);

        return Apply(ready, restart: true, silent: false)
            ? new UpdateApplyResult(true)
            : new UpdateApplyResult(false, null, "No se pudo lanzar el actualizador. Inténtalo de nuevo o reinstala con Setup.exe.");
    }

    /// <summary>Arma/desarma "Instalar al cerrar la caja": difiere la instalación hasta que se cierra la caja.</summary>
    public void SetApplyAtCashClose(bool armed)
        => Set(s => s with { ApplyAtCashClose = armed });

    /// <summary>
    /// Lo llama la app, sincrónicamente, al salir: si hay una versión lista, está activada la opción de instalar al
    /// salir y no quedan ventas sin subir, se lanza el actualizador en modo SILENCIOSO (sin reinicio: al próximo
    /// arranque entra la versión nueva). Con pendientes no se instala nada: la próxima vez se reintenta.
    /// </summary>
    public void OnAppExiting()
    {
        try
        {
            var ready = _ready;
            // Returns early when an apply has already started, so a restart that is under way is
            // not launched a second time in silent mode.
            if (ready is null || !_options.ApplyOnExit || Volatile.Read(ref _applied) == 1)
                return;

            // Blocks on purpose: this runs synchronously during shutdown, and there may be no
            // later moment to await.
            var counts = _outbox.GetCountsAsync().GetAwaiter().GetResult();
            // Pending sales and pending cash operations are added together; any nonzero total
            // skips the install, and the next exit tries again.
            if (counts.PendingSales + counts.PendingCash > 0)
            {
                LogSkipExit(_logger, counts.PendingSales + counts.PendingCash);
                return;
            }

            Apply(ready, restart: false, silent: true);
        }
        catch (Exception ex)
        {
            LogApplyFailed(_logger, ex);
        }
    }

    /// <summary>
    /// Bucle de fondo: comprueba en el arranque (tras el retardo inicial), vuelve a comprobar cada intervalo y, si hay
    /// una versión lista y se ha armado "instalar al cerrar la caja", la aplica en cuanto la caja está cerrada y no
    /// hay nada en curso.
    /// </summary>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Disabled: the loop never starts. Copies that are not installed still run one check, so
        // they show the Unavailable notice, and then stop.
        if (!_options.Enabled) return;
        try
        {
            // Negative delays are treated as 0, because Task.Delay throws on negative values.
            await Task.Delay(TimeSpan.FromSeconds(Math.Max(0, _options.InitialDelaySeconds)), _clock, stoppingToken).ConfigureAwait(false);
            // The interval is kept between 15 minutes and one week. For example, 0 becomes 0.25
            // hours, and 1000 becomes 168 hours.
            var interval = TimeSpan.FromHours(Math.Clamp(_options.CheckIntervalHours, 0.25, 24.0 * 7));
            // MinValue makes the first pass of the loop check at once.
            var nextCheck = DateTimeOffset.MinValue;

            while (!stoppingToken.IsCancellationRequested)
            {
                // The loop wakes every ArmedPollInterval, but checks the feed only once the
                // interval has passed.
                if (_clock.GetUtcNow() >= nextCheck)
                {
                    await CheckAsync(stoppingToken).ConfigureAwait(false);
                    nextCheck = _clock.GetUtcNow() + interval;
                    // No está instalada (portable/dev): no se comprueba de nuevo — el aviso ya está puesto.
                    if (Current.Phase == UpdatePhase.Unavailable) return;
                }

                // Diferido armado por el operador: con la caja cerrada y la puerta abierta, instalar y reiniciar.
                if (Current.ApplyAtCashClose && _ready is { } ready
                    && (await _gate.EvaluateAsync(requireCashClosed: true, stoppingToken).ConfigureAwait(false)).CanApply)
                {
                    LogApplyAtClose(_logger, ready.Version);
                    // A launch failure is not checked here: Apply resets _applied, but the loop
                    // still ends, so an armed install is not retried.
                    Apply(ready, restart: true, silent: false);
                    return; // el proceso se cierra: no hay más que hacer
                }

                // This poll also spaces out the checks; with a long interval, a pass does nothing
                // but look at the cash-close gate.
                await Task.Delay(ArmedPollInterval, _clock, stoppingToken).ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested) { }
    }

    /// <summary>
    /// Lanza el actualizador con la versión lista. Idempotente: solo la primera invocación actúa; las siguientes
    /// devuelven true sin hacer nada. Con restart=true se solicita además el cierre de la app. Devuelve false si
    /// el actualizador no se pudo lanzar (y entonces se permite reintentar).
    /// </summary>
    private bool Apply(UpdateCandidate ready, bool restart, bool silent)
    {
        // An atomic exchange, so two callers that race each other (exit, cash close, the button)
        // never launch the updater twice.
        if (Interlocked.Exchange(ref _applied, 1) == 1)
            return true; // ya hay una aplicación en curso (reinicio o salida): no la pisamos

        try
        {
            LogApplying(_logger, ready.Version, restart);
            _backend.ApplyAfterExit(ResolveFeed(), ready, silent, restart);
        }
        catch (Exception ex)
        {
            Interlocked.Exchange(ref _applied, 0);
            LogApplyFailed(_logger, ex);
            return false;
        }

        // Shutdown is requested only after the launch succeeds; for the exit path (restart=false)
        // the app is already closing.
        if (restart)
            _lifetime.RequestShutdown();
        return true;
    }

    private bool SafeIsInstalled()
    {
        // Any exception from the installation probe counts as not installed, so IsAvailable never
        // throws.
        try { return _backend.IsInstalled; } catch (Exception) { return false; }
    }

    private UpdateSnapshot Set(Func<UpdateSnapshot, UpdateSnapshot> change)
    {
        UpdateSnapshot snapshot;
        lock (_stateLock)
        {
            snapshot = change(_current);
            // When nothing changes, no event is raised; record equality compares every field, so
            // repeated progress values stay quiet.
            if (snapshot == _current)
                return snapshot;

            _current = snapshot;
        }

        // Se notifica fuera del candado: los handlers pueden volver a leer Current.
        Changed?.Invoke(this, snapshot);
        return snapshot;
    }

    public override void Dispose()
    {
        _checkLock.Dispose();
        base.Dispose();
    }

    [LoggerMessage(Level = LogLevel.Information, Message = "Actualizacion {Version} disponible en {Feed}: descargando")]
    private static partial void LogFound(ILogger logger, string version, Uri feed);

    [LoggerMessage(Level = LogLevel.Information, Message = "Actualizacion {Version} descargada: se instalara al reiniciar")]
    private static partial void LogDownloaded(ILogger logger, string version);

    [LoggerMessage(Level = LogLevel.Warning, Message = "No se pudo comprobar actualizaciones en {Feed}")]
    private static partial void LogCheckFailed(ILogger logger, Exception ex, Uri feed);

    [LoggerMessage(Level = LogLevel.Information, Message = "Caja cerrada y nada en curso: aplicando la actualizacion {Version}")]
    private static partial void LogApplyAtClose(ILogger logger, string version);

    [LoggerMessage(Level = LogLevel.Information, Message = "Aplicando la actualizacion {Version} (reiniciar: {Restart})")]
    private static partial void LogApplying(ILogger logger, string version, bool restart);

    [LoggerMessage(Level = LogLevel.Information, Message = "No se instala al salir: {Pending} pendientes de subir")]
    private static partial void LogSkipExit(ILogger logger, int pending);

    [LoggerMessage(Level = LogLevel.Error, Message = "No se pudo lanzar el actualizador")]
    private static partial void LogApplyFailed(ILogger logger, Exception ex);
}
