namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Envelope returned by the two
/// pre-bill wire endpoints (<c>POST /api/v1/pos/display/pre-bill</c>
/// and <c>POST /api/v1/pos/orders/{id}/print-prebill</c>).
///
/// Carries the <see cref="Account"/> snapshot (the up-to-date open
/// order) together with the server-computed <see cref="Bill"/> so the
/// caller has a single response to drive both the 4"×6" card renderer
/// (full PreBill) and the cart-snapshot update inside ElbeVio POS
/// (the <see cref="Account"/>). <see cref="ServerTime"/> is the
/// authoritative <c>Fecha:</c> stamp the cloud renders on the move-aside
/// tab and on the card.
/// </summary>
public sealed record PreBillResponse
{
    /// <summary>
    /// All three members are required, so a response can never carry a bill without the open order
    /// it was computed from.
    /// </summary>
    public required OpenOrder Account { get; init; }
    public required PreBill Bill { get; init; }
    public required System.DateTimeOffset ServerTime { get; init; }
}
