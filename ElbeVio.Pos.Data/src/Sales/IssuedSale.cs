using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Data.Sales;

/// <summary>
/// Venta lista para transportarse: su contrato y el JSON exacto que se va a enviar.
/// </summary>
/// <param name="AlreadyExisted">
/// True cuando el contrato se leyo de la base y no se emitio en esta corrida.
/// </param>
public sealed record IssuedSale(Sale Sale, string PayloadJson, bool AlreadyExisted);
