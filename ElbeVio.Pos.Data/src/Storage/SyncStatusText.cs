/*
 * Translates SyncStatus values to and from the uppercase text stored in sales_outbox.status, and
 * tells which states are final.
 */
using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Data.Storage;

/// <summary>
/// Texto con el que <see cref="SyncStatus" /> se guarda en <c>sales_outbox.status</c>.
/// </summary>
public static class SyncStatusText
{
    /// <summary>
    /// Each enum value maps to exactly one text, and an unlisted value throws instead of writing an
    /// unknown status.
    /// </summary>
    public static string ToDb(SyncStatus status) => status switch
    {
        SyncStatus.Pending => "PENDING",
        SyncStatus.Sending => "SENDING",
        SyncStatus.Created => "CREATED",
        SyncStatus.Duplicate => "DUPLICATE",
        SyncStatus.Rejected => "REJECTED",
        _ => throw new ArgumentOutOfRangeException(nameof(status), status, null)
    };

    /// <summary>
    /// Matching is exact and case-sensitive, so "pending" throws ArgumentOutOfRangeException.
    /// Pending and Sending are the only states not counted as resolved.
    /// </summary>
    public static SyncStatus FromDb(string value) => value switch
    {
        "PENDING" => SyncStatus.Pending,
        "SENDING" => SyncStatus.Sending,
        "CREATED" => SyncStatus.Created,
        "DUPLICATE" => SyncStatus.Duplicate,
        "REJECTED" => SyncStatus.Rejected,
        _ => throw new ArgumentOutOfRangeException(nameof(value), value, "Estado de sincronizacion desconocido")
    };

    /// <summary>True si la venta ya no necesita intentarse.</summary>
    public static bool IsResolved(SyncStatus status) => status is
        SyncStatus.Created or SyncStatus.Duplicate or SyncStatus.Rejected;
}
