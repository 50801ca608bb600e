using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Printing.Templates;

/// <summary>Entrada del ticket de venta.</summary>
/// <param name="Sale">Datos del documento.</param>
/// <param name="Catalog">Terminal (nombre) y cabecera del restaurante.</param>
/// <param name="Copy">Imprime el documento como copia.</param>
/// <param name="PrintQr">Imprime el QR tributario.</param>
/// <param name="OrderNumber">Número de pedido.</param>
/// <param name="SubstitutesTicket">Nº de ticket que sustituye.</param>
public sealed record SaleTicketInput(
    Sale Sale,
    CatalogResponse Catalog,
    bool Copy = false,
    bool PrintQr = true,
    int? OrderNumber = null,
    string? SubstitutesTicket = null);
