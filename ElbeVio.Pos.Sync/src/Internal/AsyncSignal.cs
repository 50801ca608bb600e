using System;
using System.Threading;
using System.Threading.Tasks;

namespace ElbeVio.Pos.Sync.Internal;

/// <summary>
/// Despertar del bucle de sincronización: a lo sumo una alerta pendiente. Mientras nadie la consuma, más avisos
/// no se acumulan — el bucle ya va a reanudar.
/// </summary>
internal sealed class AsyncSignal : IDisposable
{
    private readonly SemaphoreSlim _semaphore = new(0, 1);

    public void Set()
    {
        try
        {
            // Releasing only from zero keeps at most one pending wake; Set may run after Dispose,
            // which is ignored.
            if (_semaphore.CurrentCount == 0)
            {
                _semaphore.Release();
            }
        }
        catch (SemaphoreFullException)
        {
        }
        catch (ObjectDisposedException)
        {
        }
    }

    /// <summary>
    /// False on timeout lets the loop run its periodic pass anyway.
    /// </summary>
    public Task<bool> WaitAsync(TimeSpan timeout, CancellationToken ct) => _semaphore.WaitAsync(timeout, ct);

    public void Dispose() => _semaphore.Dispose();
}
