using System.Text.Json.Serialization;

namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Verifactu chain snapshot recorded on every paid sale.
/// The hash links each record to <see cref="PreviousHash"/>.
/// </summary>
public sealed record SaleVerifactu
{
    /// <summary>
    /// Record type token for a new (registration) record.
    /// </summary>
    public const string AltaRecordType = "ALTA";

    /// <summary>
    /// Installation identifier of this POS.
    /// </summary>
    public required string InstallationNumber { get; init; }

    /// <summary>
    /// Sequential number within this POS installation's Verifactu chain.
    /// </summary>
    public required long ChainSequence { get; init; }

    /// <summary>
    /// Hash of the previous Verifactu record on this installation, or <c>null</c> for the first record.
    /// </summary>
    [JsonIgnore(
        Condition = JsonIgnoreCondition.Never)]
    public string? PreviousHash { get; init; }

    /// <summary>
    /// Hash of the record (invoice + chain + previous hash).
    /// </summary>
    public required string Hash { get; init; }

    /// <summary>
    /// Generation timestamp with time zone, as text.
    /// </summary>
    public required string GeneratedAtTz { get; init; }

    /// <summary>
    /// Record type token for this Verifactu event.
    /// </summary>
    public string RecordType { get; init; } = AltaRecordType;
}
