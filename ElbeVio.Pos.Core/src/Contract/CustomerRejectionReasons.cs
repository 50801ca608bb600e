namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Opaque rejection tokens for <see cref="StableCustomerResponse.RejectionReasonCode"/>
/// and <see cref="StableCustomerResponse.LookupReasonCode"/>. Consumers branch on these
/// instead of parsing <c>rejectionReasonMessage</c>.
/// </summary>
public static class CustomerRejectionReasons
{
    /// <summary>Invalid or malformed tax id.</summary>
    public const string NifInvalid = "NIF_INVALID";

    /// <summary>Tax id and name both typed, but the tax DB's registered name doesn't match.</summary>
    public const string NifMismatch = "NIF_MISMATCH";

    /// <summary>
    /// Opaque token; consumers branch on it rather than on the message, so the string must stay
    /// stable.
    /// </summary>
    public const string NifInUse = "NIF_IN_USE";
}
