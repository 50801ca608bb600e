using Avalonia.Threading;
using ElbeVio.Pos.Data.Storage;
using Microsoft.Extensions.Logging;

namespace ElbeVio.Pos.App.Services;

/// <summary>
/// Rede de seguridad de la app de escritorio: convierte cualquier excepción que escape
/// de los manejadores (las de la pantalla en el hilo de UI, las de las tareas en segundo
/// plano y las del proceso entero) en un aviso en la propia pantalla y una línea en el
/// registro local, en vez de los cuadros de diálogo nativos de .NET o de una tarea que
/// muere en silencio.
///
/// Solo AVISA, no recupera: un error que escapó de un manejador significa que el código
/// no sabía qué hacer con él.
///
/// El mensaje al cajero es siempre el mismo texto fijo (<see cref="UserMessage"/>), sin
/// detalles de la excepción; la entrada del diario (<c>UNHANDLED_EXCEPTION</c>, con origen
/// <c>pantalla</c>, <c>tarea</c> o <c>proceso</c>) es <c>[origen] Tipo: mensaje</c>.
/// </summary>
public sealed class GlobalExceptionHandler
{
    /// <summary>
    /// Texto fijo que ve el cajero cuando algo falla.
    /// </summary>
    public const string UserMessage =
        "Algo ha fallado en la pantalla. El error queda registrado y puedes seguir "
        + "trabajando; si se repite, avisa a soporte.";

    /// <summary>
    /// Entre aviso y aviso, diez segundos: si la excepción salta en bucle (cada frame de pintado, por
    /// ejemplo), los avisos no se apilan hasta taparlo todo. Lo que se limita es la presentación,
    /// no el registro: cada excepción se registra entera.
    /// </summary>
    private static readonly TimeSpan ToastInterval = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Excepciones reportadas a lo largo de la ejecución (hayan llegado con aviso al
    /// cajero o no). Para el diagnóstico y las pruebas.
    /// </summary>
    public int Reported { get; private set; }

    private readonly IOverlayService _overlay;
    private readonly IUiDispatcher _ui;
    private readonly IEventLog _events;
    private readonly TimeProvider _clock;
    private readonly ILogger<GlobalExceptionHandler> _log;
    private int _installed;

    /// <summary>
    /// Cuándo se avisó por última vez al cajero. Al principio, <see cref="DateTimeOffset.MinValue"/>,
    /// asi que la primera excepción sí se anuncia.
    /// </summary>
    private DateTimeOffset _lastToast = DateTimeOffset.MinValue;

    public GlobalExceptionHandler(
        IOverlayService overlay, IUiDispatcher ui, IEventLog events, TimeProvider clock, ILogger<GlobalExceptionHandler> log)
    {
        _overlay = overlay;
        _ui = ui;
        _events = events;
        _clock = clock;
        _log = log;
    }

    /// <summary>
    /// Cuelga la red en los tres frentes. Basta con llamarlo una vez; las llamadas
    /// siguientes no hacen nada.
    /// </summary>
    public void Install()
    {
        // Exchange makes Install idempotent even under concurrent calls. Only the caller that
        // finds 0 subscribes, so the handlers are never attached twice and no exception is
        // reported twice.
        if (Interlocked.Exchange(ref _installed, 1) == 1)
        {
            // Ya instalado: no se vuelve a suscribir.
            return;
        }

        // Terminando (IsTerminating) también se anota, esta vez sin aviso y esperando a que
        // la entrada quede escrita: el proceso entero cae ahora mismo.
        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
        {
            // Thrown objects that are not an Exception are ignored. When IsTerminating is set,
            // Report waits for the journal write and shows no toast.
            if (e.ExceptionObject is Exception ex) Report(ex, source: "proceso", fatal: e.IsTerminating);
        };

        // Las excepciones de tareas no esperadas (async void, fire-and-forget,
        // continuaciones rotas).
        TaskScheduler.UnobservedTaskException += (_, e) =>
        {
            e.SetObserved();   // que no se las lleve el finalizador al cerrar
            Report(e.Exception, source: "tarea");
        };

        // El hilo de UI de Avalonia: un throw en un evento de la pantalla. Marcarlo con
        // Handled evita que la app caiga; sigue siendo un fallo (se anota y se avisa igual).
        Dispatcher.UIThread.UnhandledException += (_, e) =>
        {
            e.Handled = true;
            Report(e.Exception, source: "pantalla");
        };
    }

    /// <summary>
    /// Punto único de registro: lo llaman los tres enganches y cualquier manejador
    /// que quiera dejar constancia de un error de la misma forma.
    /// </summary>
    public void Report(Exception exception, string source, bool fatal = false)
    {
        ArgumentNullException.ThrowIfNull(exception);
        // The count goes up before any logging, so it includes exceptions whose logging then
        // fails.
        Reported++;

        // Primero el ILogger, con la excepción completa.
        try
        {
            _log.LogError(exception, "Excepcion no controlada ({Source})", source);
        }
        catch
        {
            // Un fallo del logger no debe impedir el resto del registro.
        }

        // Después el diario de eventos: en un fallo fatal se espera hasta dos segundos a que
        // quede escrito; si no, un fallo de la escritura se observa y se descarta.
        try
        {
            var task = _events.WriteAsync(
                fatal ? EventLevel.Error : EventLevel.Warn,
                "UNHANDLED_EXCEPTION",
                $"[{source}] {exception.GetType().Name}: {exception.Message}");
            // Wait returns false on timeout and throws if the write faulted; the catch below
            // absorbs that. On the non-fatal path the continuation reads t.Exception, which marks
            // the fault as observed so it does not come back through UnobservedTaskException and
            // get reported again.
            if (fatal) task.Wait(TimeSpan.FromSeconds(2));
            else _ = task.ContinueWith(
                t => t.Exception,
                TaskContinuationOptions.OnlyOnFaulted);
        }
        catch { }

        if (fatal) return;   // el proceso se va: sin aviso en pantalla

        // Al cajero, el mensaje fijo (nunca el texto interno), como mucho uno por intervalo y
        // publicado en el hilo de UI, porque el aviso puede venir de una tarea en segundo plano.
        var now = _clock.GetUtcNow();
        // _lastToast moves only when a toast is actually shown. Example: toast at 0 s, a new
        // exception at 9 s is logged but silent, and one at 10 s is shown.
        if (now - _lastToast < ToastInterval) return;
        _lastToast = now;
        // Post only queues the toast, so Report returns before it appears, even when called off
        // the UI thread.
        _ui.Post(() => _overlay.Toast(UserMessage, ToastKind.Error));
    }
}
