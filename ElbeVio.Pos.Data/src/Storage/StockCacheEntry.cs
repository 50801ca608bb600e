namespace ElbeVio.Pos.Data.Storage;

/// <summary>Registro en cache de las existencias bajadas del servidor.</summary>
/// <param name="Kind">Tipo de existencias guardadas.</param>
/// <param name="ETag">Huella devuelta por el servidor.</param>
/// <param name="Json">Cuerpo exacto de la respuesta.</param>
/// <param name="FetchedAt">Cuando se confirmo en este equipo.</param>
/// <param name="ServerTime">Reloj del servidor correspondiente a estas existencias.</param>
public sealed record StockCacheEntry(
    string Kind,
    string ETag,
    string Json,
    DateTimeOffset FetchedAt,
    DateTimeOffset ServerTime
);
