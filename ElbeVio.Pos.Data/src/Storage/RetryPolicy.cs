using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Data.Storage;

/// <summary>
/// Cuanto esperar antes del siguiente intento de una venta que no se alcanzo.
/// </summary>
public static class RetryPolicy
{
    /// <summary>
    /// Espera exponencial acotada: 5 s, 10 s, 20 s... con tope de 15 minutos. Asi un
    /// back-office caido no se castiga con reintentos cada pocos segundos para siempre y,
    /// al volver, la venta se recupera sin esperar horas.
    /// </summary>
    public static TimeSpan DelayFor(int attempts)
    {
        // Attempts of 1 or less give exponent 0 (5 s); the clamp at 10 keeps Math.Pow finite for
        // huge counts.
        var exponent = Math.Clamp(attempts - 1, 0, 10);
        // Example: attempts 4 gives 5 * 2^3 = 40 s; from attempts 9 on, 5 * 256 = 1280 is cut to
        // the 900 s cap.
        var seconds = Math.Min(5.0 * Math.Pow(2, exponent), 900.0);
        return TimeSpan.FromSeconds(seconds);
    }
}
