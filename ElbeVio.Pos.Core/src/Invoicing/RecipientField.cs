namespace ElbeVio.Pos.Core.Invoicing;

/// <summary>
/// A field of the official recipient data, used in recipient-validation result entries.
/// </summary>
public enum RecipientField
{
    /// <summary>
    /// Lists the recipient fields a validation entry may point at.
    /// </summary>
    Nif,
    Name,
    Address,
    PostalCode,
    City,
    Country,
}
