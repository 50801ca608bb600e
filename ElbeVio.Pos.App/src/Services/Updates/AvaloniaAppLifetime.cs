using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;

namespace ElbeVio.Pos.App.Services.Updates;

/// <summary>
/// Cierra la aplicación de verdad. `MainWindow.Close()` no basta: la app seguiría viva.
/// La instalación no puede empezar hasta que el proceso termine del todo.
/// </summary>
public sealed class AvaloniaAppLifetime : IAppLifetime
{
    /// <summary>
    /// Post queues the shutdown on the UI thread, so this method returns at once and can be called
    /// from any thread.
    /// </summary>
    public void RequestShutdown()
        => Dispatcher.UIThread.Post(() =>
        {
            // Outside a classic desktop lifetime nothing happens and the process keeps running.
            if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime)
                lifetime.Shutdown();
        });
}
