using ElbeVio.Pos.Core.Cash;

namespace ElbeVio.Pos.Data.Storage;

/// <summary>
/// Sync overview across both outboxes.
/// </summary>
public interface IOutboxStatus
{
    Task<OutboxCounts> GetCountsAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns null when nothing has ever synced.
    /// </summary>
    Task<DateTimeOffset?> GetLastSyncedAtAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// PV1-37 C: 204 del backend = política de reintentos agotada. Limpia
    /// <c>next_attempt_at</c> y el contador de errores de los eventos
    /// <c>transient</c> que cayeron en alguno de los códigos dados, para que
    /// el ciclo de red los recoja enseguida en vez de esperar al backoff.
    /// Devuelve cuántos se han desbloqueado.
    /// </summary>
    Task<int> ClearRetryDelayAsync(IReadOnlyCollection<string> lastErrorCodes, CancellationToken cancellationToken = default);
}
