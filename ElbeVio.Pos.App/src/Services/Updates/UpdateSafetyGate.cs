using ElbeVio.Pos.Data.Cash;
using ElbeVio.Pos.Data.Storage;

namespace ElbeVio.Pos.App.Services.Updates;

/// <summary>
/// Motivos por los que instalar ya es mala idea. Sin ninguno, la actualización puede aplicarse.
/// </summary>
public sealed record UpdateBlockers(IReadOnlyList<string> Reasons, bool CashOpen)
{
    /// <summary>
    /// CashOpen does not count here; it only blocks when the caller asked for the till to be
    /// closed.
    /// </summary>
    public bool CanApply => Reasons.Count == 0;
}

/// <summary>
/// Criterio único de <b>seguridad</b>: «cuándo es seguro interrumpir la aplicación».
///
/// Lo comparten el aviso manual y el aplicado automático.
/// </summary>
public sealed class UpdateSafetyGate
{
    readonly IOutboxStatus    _outbox;
    readonly ICashRegister    _cash;
    readonly ICartBackupStore _cart;
    readonly CartBackupService _cartBackup;
    readonly OverlayHost      _overlay;

    public UpdateSafetyGate(IOutboxStatus outbox, ICashRegister cash, ICartBackupStore cart,
                            CartBackupService cartBackup, OverlayHost overlay)
    {
        _outbox     = outbox;
        _cash       = cash;
        _cart       = cart;
        _cartBackup  = cartBackup;
        _overlay    = overlay;
    }

    /// <param name="requireCashClosed">Si es verdadero, una caja abierta también bloquea la actualización.</param>
    public async Task<UpdateBlockers> EvaluateAsync(bool requireCashClosed, CancellationToken ct = default)
    {
        // Every check is run even after one has failed, so the cashier sees all the reasons
        // together.
        var reasons = new List<string>(4);

        // Un cobro o un formulario abierto es trabajo del cajero sin guardar.
        if (_overlay.HasOverlay || _overlay.HasFullScreen)
            reasons.Add("Hay un cobro o una ventana abierta: termínalo primero.");

        // Se vuelca el último cambio pendiente del ticket y se lee una instantánea limpia.
        await _cartBackup.FlushAsync().ConfigureAwait(false);
        // The flush has to come first; otherwise an item added just now would not be in the stored
        // cart yet and would not block.
        var cart = await _cart.GetAsync(ct).ConfigureAwait(false);
        // A stored cart with no items counts as an empty sale.
        if (cart is not null && cart.ItemCount > 0)
            reasons.Add("Hay una venta en curso: cóbrala, apárcala o vacía el ticket.");

        // Cerrar la app pararía la subida de lo ya cobrado.
        var counts = await _outbox.GetCountsAsync(ct).ConfigureAwait(false);
        // Sales and till movements add up to one count: 2 sales and 1 movement give "Hay 3 ...".
        var pending = counts.PendingSales + counts.PendingCash;
        if (pending > 0)
            reasons.Add(pending == 1
                ? "Hay 1 venta o movimiento de caja sin subir: espera a que se sincronice."
                : $"Hay {pending} ventas o movimientos de caja sin subir: espera a que se sincronicen.");

        // The till session is always read, even when it does not block, so the caller can still
        // see that it is open.
        var cashOpen = (await _cash.GetOpenSessionAsync(ct).ConfigureAwait(false)) is not null;
        if (requireCashClosed && cashOpen)
            reasons.Add("La caja sigue abierta: se actualizará al cerrarla.");

        return new UpdateBlockers(reasons, cashOpen);
    }
}
