/*
 * Immutable record holding a Verifactu submission flag and an optional activation timestamp.
 */
namespace ElbeVio.Pos.Core.Contract;

public sealed record CatalogVerifactu
{
    public required bool SubmissionEnabled { get; init; }
    public DateTimeOffset? ActivatedAt { get; init; }
}
