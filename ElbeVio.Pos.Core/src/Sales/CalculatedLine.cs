namespace ElbeVio.Pos.Core.Sales;

/// <summary>Una línea calculada: cantidad, precio con modificadores, bruto, descuento y total.</summary>
public sealed record CalculatedLine(
    SaleLineDraft Draft,
    int Quantity,
    // Precio unitario + modificadores.
    long UnitWithModifiersCents,
    long GrossCents,
    long DiscountCents,
    long TotalCents);
