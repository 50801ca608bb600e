namespace ElbeVio.Pos.Data.Storage;

/// <summary>
/// PV1-30: único respaldo local del carrito en curso. Persiste en
/// cada cambio y se borra al cobrar o aparcar de forma deliberada
/// (el ticket aparcado es otra cosa, otro almacén).
/// </summary>
public interface ICartBackupStore
{
    /// <summary>«Recuperado» solo es válido estando aparcado.</summary>
    public const string RecoveredLabel = "Recuperado";

    /// <summary>
    /// Called on every cart change, so it overwrites the single backup.
    /// </summary>
    Task SaveAsync(CartBackup backup, CancellationToken cancellationToken = default);
    Task ClearAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns null when no backup is stored.
    /// </summary>
    Task<CartBackup?> GetAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Convierte el respaldo en un ticket aparcado (etiqueta «Recuperado»)
    /// y borra el carrito. El ticket reaparece en el panel de aparcados;
    /// continuar con él es lo que lo elimina de ahí y rehidrata el carrito.
    /// </summary>
    Task<ParkedTicket?> RecoverToParkedAsync(CancellationToken cancellationToken = default);
}
