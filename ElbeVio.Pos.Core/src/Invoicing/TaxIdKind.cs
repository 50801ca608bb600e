namespace ElbeVio.Pos.Core.Invoicing;

/// <summary>
/// Kind of tax identifier registered for a customer.
/// </summary>
public enum TaxIdKind
{
    /// <summary>
    /// Lists the kinds of tax id a customer may have registered.
    /// </summary>
    Nif,
    Nie,
    Cif,
    /// <summary>A NIF-IVA (intra-Community VAT number).</summary>
    NifIva,
}
