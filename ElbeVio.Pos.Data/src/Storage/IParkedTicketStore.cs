using System.Text.Json;
using ElbeVio.Pos.Core.Cash;

namespace ElbeVio.Pos.Data.Storage;

/// <summary>
/// Carrito guardado por mesa u orden o «pendiente de cliente» (no es
/// un cuaderno: guarda el carrito completo para reanudar donde se dejó).
/// Aparcar es libre y guarda incluso un carrito vacío; no muta stock
/// ni abre ninguna caja (PV1-19).
/// </summary>
public interface IParkedTicketStore
{
    /// <summary>Tope de la etiqueta del ticket aparcado.</summary>
    public const int MaxLabelLength = 60;

    /// <summary>
    /// An empty cart can be parked as well; parking changes no stock.
    /// </summary>
    Task<ParkedTicket> ParkAsync(ParkedTicketDraft draft, CancellationToken cancellationToken = default);
    /// <summary>
    /// Lists only tickets in Active status.
    /// </summary>
    Task<IReadOnlyList<ParkedTicket>> ListActiveAsync(CancellationToken cancellationToken = default);
    Task<int> CountActiveAsync(CancellationToken cancellationToken = default);

    /// <summary>Recupera el carrito y deja el ticket como RECOVERED. Idempotente.</summary>
    Task<ParkedTicket?> TakeAsync(string parkedId, string tpvUserId, CancellationToken cancellationToken = default);

    /// <summary>PV1-33: deshace la recuperación RECOVERED → ACTIVE.</summary>
    Task<bool> ReactivateAsync(string parkedId, string? reason, CancellationToken cancellationToken = default);

    /// <summary>Descarta el ticket aparcado (no borra registros fiscales).</summary>
    Task<bool> DiscardAsync(string parkedId, string tpvUserId, CancellationToken cancellationToken = default);

    /// <summary>PV1-19: expira los tickets aparcados de días anteriores (caja de hoy). Devuelve cuántos se han expirado.</summary>
    Task<int> ExpireAfterCashCloseAsync(CancellationToken cancellationToken = default);
}
