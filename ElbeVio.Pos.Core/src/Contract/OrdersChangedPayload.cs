namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Payload of the `orders.changed` SignalR event (contract §3.7).
/// `OrderId` is null when the server cannot single out a specific
/// order (e.g. a bulk status change or a kiosk-side optimistic
/// write that needs verification). The kiosk response is always
/// `GET /pos/orders/by-id/{orderNumber}` — never a delta.
/// </summary>
public sealed record OrdersChangedPayload
{
    /// <summary>
    /// Null means no single order can be named; the kiosk still refetches by id, never applies a
    /// delta.
    /// </summary>
    public string? OrderId { get; init; }

    /// <summary>Free-form server hint ("pending-confirm", "paid" etc.) — informational, do not branch on values we do not know.</summary>
    public string? Reason { get; init; }
}
