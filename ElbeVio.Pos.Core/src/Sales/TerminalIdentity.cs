using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Numbering;
using ElbeVio.Pos.Core.Verifactu;

namespace ElbeVio.Pos.Core.Sales;

/// <summary>The terminal/issuer identity used when issuing a sale record.</summary>
public sealed record TerminalIdentity(
    string SeriesCode,
    string InstallationNumber,
    string IssuerCif,
    TerminalSeries? Series = null)
{
    /// <summary>The normalized issuer NIF, or an empty string when it cannot be normalized.</summary>
    public string IssuerNifForHash => VerifactuFormat.NormalizeNif(IssuerCif) ?? string.Empty;

    /// <summary>The supplied series, or the default series for <see cref="SeriesCode"/>.</summary>
    public TerminalSeries EffectiveSeries => Series ?? InvoiceNumbering.TerminalSeriesSet(SeriesCode);
}
