namespace ElbeVio.Pos.Core.Sales;

/// <summary>
/// Matemática de pagos en efectivo: fraccionados y propinas. Funciones puras.
/// Todos los importes en céntimos enteros.
/// </summary>
public static class PaymentMath
{
    public const int MinParts = 2;
    public const int MaxParts = 5;

    /// <summary>
    /// Reparto en partes iguales: <c>parts - 1</c> partes de <c>floor(total / parts)</c>
    /// y la última recoge el resto, de modo que la suma es exactamente
    /// <paramref name="totalCents"/>.
    /// </summary>
    public static IReadOnlyList<long> EqualParts(long totalCents, int parts)
    {
        // A single part is accepted here even though MinParts is 2; the MinParts–MaxParts range is
        // not enforced by this method.
        if (parts < 1) throw new ArgumentOutOfRangeException(nameof(parts), parts, "Al menos una parte");
        if (totalCents < 0) throw new ArgumentOutOfRangeException(nameof(totalCents), totalCents, "Importe negativo");

        // Example: 1000 cents in 3 parts gives 333, 333 and 334; a total of 0 gives all zeros.
        var share = totalCents / parts; // división truncada: los importes son ≥ 0
        var result = new List<long>(parts);
        for (var i = 0; i < parts - 1; i++) result.Add(share);
        result.Add(totalCents - share * (parts - 1));
        return result;
    }

    /// <summary>
    /// Propina para redondear el total hasta el euro siguiente: lo que falta
    /// hasta el próximo múltiplo de 100 céntimos, 0 si ya es una cantidad exacta.
    /// </summary>
    public static long RoundUpTip(long baseCents)
    {
        // A zero or negative base never produces a tip. E.g. 1234 gives 66; 1200 gives 0.
        if (baseCents <= 0) return 0;
        var rest = baseCents % 100;
        return rest == 0 ? 0 : 100 - rest;
    }

    /// <summary>
    /// Propina como porcentaje del importe, redondeada al céntimo. 0 para base
    /// o porcentaje no positivos.
    /// </summary>
    public static long PercentTip(long baseCents, int percent) =>
        baseCents <= 0 || percent <= 0
            ? 0
            : JsMath.RoundToLong(baseCents * percent / 100.0);
}
