namespace ElbeVio.Pos.Core.Numbering;

/// <summary>
/// Numbering series letter for invoices: T (invoice series), F (invoice series),
/// R (rectificativa series).
/// </summary>
public enum SeriesLetter
{
    /// <summary>
    /// Numbering series letter, used by InvoiceType: F1 takes T, F2 takes F, and both R1 and R5
    /// take R.
    /// </summary>
    T,
    F,
    R,
}
