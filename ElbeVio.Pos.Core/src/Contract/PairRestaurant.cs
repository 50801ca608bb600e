/*
 * Restaurant identity in a pairing result; Id, Slug and Name are required, while LegalName and Cif
 * are optional.
 */
namespace ElbeVio.Pos.Core.Contract;

public sealed record PairRestaurant
{
    public required string Id { get; init; }
    public required string Slug { get; init; }
    public required string Name { get; init; }
    public string? LegalName { get; init; }
    public string? Cif { get; init; }
}
