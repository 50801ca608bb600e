namespace ElbeVio.Pos.Core.Tax;

/// <summary>
/// Una línea de entrada al desglose fiscal (Facturae InformacionAdicional.js o
/// taxBreakdown.js de ventass2). Entradas ENTERAS de cents; el llamador convierte.
/// </summary>
/// <param name="GrossCents">Importe bruto con IVA, en cents.</param>
/// <param name="TaxRate">Tipo impositivo en porcentaje, p.ej. 10 o 21.</param>
public readonly record struct TaxLineInput(long GrossCents, double TaxRate);

/// <summary>Una fila del desglose por tipo impositivo (equivalente a InformacionAdicional.Desglose).</summary>
public sealed record TaxBreakdownEntry(double TaxRate, long GrossCents, long BaseCents, long TaxCents);
