namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Invoice document types for a fiscal sale commit (F1/F2/R1/R5).
/// </summary>
public enum InvoiceType
{
    /// <summary>Commercial/electronic invoice — numbering series T.</summary>
    F1,

    /// <summary>Simplified invoice — numbering series F.</summary>
    F2,

    /// <summary>Rectificativa (Art 80.1/80.2/80.6) — numbering series R.</summary>
    R1,

    /// <summary>Simplified rectificativa — numbering series R.</summary>
    R5,
}
