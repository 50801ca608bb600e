namespace ElbeVio.Pos.Core.Numbering;

/// <summary>Result of parsing a legally formatted invoice number.</summary>
/// <param name="Series">Series.</param>
/// <param name="Letter">Letter.</param>
/// <param name="SeriesCode">Series Code.</param>
/// <param name="FiscalYear">Fiscal Year.</param>
/// <param name="Sequence">Sequence number within the series and year.</param>
public sealed record ParsedInvoiceNumber(
    string Series,
    SeriesLetter Letter,
    string SeriesCode,
    int FiscalYear,
    int Sequence);
