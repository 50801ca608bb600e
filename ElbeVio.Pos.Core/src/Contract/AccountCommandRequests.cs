/*
 * Immutable input records for account commands: delivery details, a customer patch, and requests
 * to add a round, remove a line, fire a course or move to a table. Command requests carry a TPV
 * user id and expected version string.
 */
namespace ElbeVio.Pos.Core.Contract;

public sealed record DeliveryInput
{
    public required string Address { get; init; }

    public string? PostalCode { get; init; }

    public string? City { get; init; }

    public string? Province { get; init; }

    public string? Notes { get; init; }
}

/// <summary>
/// A null property leaves that field out of the patch, while a non-null FieldChange carries the
/// value supplied for it.
/// </summary>
public sealed record AccountCustomerPatch
{
    public FieldChange<string>? CustomerId { get; init; }

    public FieldChange<string>? Name { get; init; }

    public FieldChange<string>? Phone { get; init; }

    public FieldChange<string>? Email { get; init; }

    /// <summary>
    /// A patch setting only Phone gives true, and an empty patch gives false.
    /// </summary>
    public bool HasChanges => CustomerId is not null ||
                              Name is not null ||
                              Phone is not null ||
                              Email is not null;
}

public sealed record AddRoundRequest
{
    public required string TpvUserId { get; init; }

    public required string ExpectedVersion { get; init; }

    public required string ClientRequestId { get; init; }

    public required IReadOnlyList<AccountLineInput> Lines { get; init; }

    public bool SendToKitchen { get; init; }
}

public sealed record RemoveLineRequest
{
    public required string TpvUserId { get; init; }

    public required string ExpectedVersion { get; init; }

    public required string ClientRequestId { get; init; }

    public int? Quantity { get; init; }

    public string? Reason { get; init; }
}

public sealed record FireCourseRequest
{
    public required string TpvUserId { get; init; }

    public required string ExpectedVersion { get; init; }

    public required int Course { get; init; }
}

public sealed record MoveAccountRequest
{
    public required string TpvUserId { get; init; }

    public required string ExpectedVersion { get; init; }

    public required string TableId { get; init; }
}

/// <summary>
/// The wrapper lets a nullable patch property separate "not given" (null wrapper) from a given
/// value.
/// </summary>
public sealed record FieldChange<T>(T Value);
