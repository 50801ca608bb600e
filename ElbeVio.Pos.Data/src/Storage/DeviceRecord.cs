/*
 * Holds the device's stored pairing identity as an immutable record. Every field except the legal
 * name, tax id and revocation time must be set on creation. Revocation has no flag of its own; it
 * is derived from whether RevokedAt has a value.
 */
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Sales;

namespace ElbeVio.Pos.Data.Storage;

/// <summary>La identidad persistida del equipo tras emparejar.</summary>
public sealed record DeviceRecord
{
    public required string DeviceId { get; init; }
    public required string TerminalId { get; init; }
    public required string TerminalName { get; init; }
    public required string TerminalKind { get; init; }
    public required string SeriesCode { get; init; }
    public required string InstallationNumber { get; init; }
    public required TerminalSeries Series { get; init; }
    public required string RestaurantId { get; init; }
    public required string RestaurantSlug { get; init; }
    public required string RestaurantName { get; init; }
    public string? LegalName { get; init; }
    public string? Cif { get; init; }
    public required DateTimeOffset PairedAt { get; init; }
    public DateTimeOffset? RevokedAt { get; init; }
    public bool IsRevoked => RevokedAt is not null;

    /// <summary>
    /// Projects only the series code, installation number, tax id and series onto a
    /// TerminalIdentity; restaurant and pairing-time data are dropped.
    /// </summary>
    public TerminalIdentity ToTerminalIdentity() => new(SeriesCode, InstallationNumber, Cif, Series);
}
