using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Sync;

/// <summary>
/// The cashier-facing customer directory (UX plan §8): type-ahead search over the
/// site's customers against the server, and in-place create / edit (the same
/// contract the B2B Customers manage form uses). Search is online-only — the
/// directory lives on the server.
/// </summary>
public interface ICustomerDirectory
{
    /// <summary>Minimum query length the UI should send before searching.</summary>
    public const int MinQueryLength = 2;

    /// <summary>Name/phone search; an empty/short query returns an empty list.</summary>
    Task<IReadOnlyList<CustomerSearchResult>> SearchAsync(string query, CancellationToken ct = default);

    /// <summary>Creates a customer noted to the site (server enforces the name/phone rule).</summary>
    Task<CreateCustomerResponse> CreateAsync(CreateCustomerRequest request, CancellationToken ct = default);

    /// <summary>Partial update — only the fields present in the request change; a phone
    /// match in-site errors with a hinting message.</summary>
    Task<UpdateCustomerResponse> UpdateAsync(string customerId, UpdateCustomerRequest request, CancellationToken ct = default);
}
