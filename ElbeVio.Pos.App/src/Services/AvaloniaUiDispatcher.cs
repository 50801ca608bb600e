using Avalonia.Threading;

namespace ElbeVio.Pos.App.Services;

/// <summary>
/// Dispatcher de UI real para Avalonia.
/// </summary>
/// <remarks>
/// Si ya estamos en el hilo de UI ejecuta inmediatamente (sin round-trip a través del loop
/// de mensajes: evita reordenación y parpadeos por un Post innecesario). Fuera del hilo de
/// UI, <c>Post</c> encola la acción con la prioridad por defecto.
/// </remarks>
public sealed class AvaloniaUiDispatcher : IUiDispatcher
{
    /// <inheritdoc />
    public void Post(Action action)
    {
        // A null action throws even on the UI thread, so misuse fails the same way on every
        // thread.
        ArgumentNullException.ThrowIfNull(action);

        // On the UI thread the action runs synchronously before Post returns, so callers there see
        // its effects straight away.
        if (Dispatcher.UIThread.CheckAccess())
        {
            action();
            return;
        }

        // Off the UI thread this only queues the action; Post returns before it runs.
        Dispatcher.UIThread.Post(action);
    }
}
