namespace ElbeVio.Pos.Core.Contract;

/// <summary>Modificador de una línea del ticket para el historial y su reimpreso: el
/// nombre y el precio persistidos por el motor.</summary>
public sealed record HistoryOrderModifier
{
    /// <summary>Nombre del modificador, tal como se persistió en la línea.</summary>
    public required string Name { get; init; }
    /// <summary>Precio del modificador en céntimos.</summary>
    public long PriceCents { get; init; }
}
