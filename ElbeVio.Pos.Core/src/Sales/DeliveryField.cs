namespace ElbeVio.Pos.Core.Sales;

/// <summary>
/// Which delivery field is missing, returned in the 409 response so the TPV can trigger the
/// modal's completion flow (Phase 6b).
/// </summary>
public enum DeliveryField
{
    /// <summary>
    /// Names the missing delivery field so the TPV can prompt for it.
    /// </summary>
    Name,
    Phone,
    Address,
    PostalCode,
    Place,
}
