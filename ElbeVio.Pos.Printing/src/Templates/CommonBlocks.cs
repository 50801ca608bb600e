using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Printing.EscPos;

namespace ElbeVio.Pos.Printing.Templates;

/// <summary>
/// Bloques que comparten las plantillas — SIEMPRE a través del builder, para no duplicarlos
/// en cada plantilla. El usuario de servicio es <b>opcional</b>: si no existe, no se pinta
/// su línea.
/// </summary>
internal static class CommonBlocks
{
    /// <summary>
    /// El bloque de EMISOR: el nombre comercial (<see cref="CatalogRestaurant.Name"/>) o, si
    /// no hay, la razón social (<see cref="CatalogRestaurant.LegalName"/>), la razón social
    /// aparte si difiere, el CIF y la dirección. Centrado, nombre en negrita, doble alto y
    /// doble ancho si cabe.
    /// </summary>
    public static void IssuerHeader(EscPosBuilder b, CatalogRestaurant restaurant)
        => IssuerHeader(b, restaurant.Name, restaurant.LegalName, restaurant.Cif, restaurant.Address);

    /// <summary>El mismo bloque de emisor por sus campos sueltos, para emisores que no vienen como <see cref="CatalogRestaurant"/>.</summary>
    public static void IssuerHeader(EscPosBuilder b, string? commercialName, string? legalName, string? cif, string? address)
    {
        b.Align(TextAlign.Center);
        // The commercial name is trimmed but the legal-name fallback is not; a blank result still
        // prints an empty bold line.
        var name = !string.IsNullOrWhiteSpace(commercialName)
            ? commercialName!.Trim()
            : legalName ?? string.Empty;
        // Double width halves the usable columns, so it is used only when the name fits in half of
        // them, e.g. 24 on a 48-column printer; double height is always on.
        var fits = Cp858.PrintedLength(name) <= b.BaseColumns / 2;
        b.Bold().Size(fits, true).Wrapped(name).NormalSize().Bold(false);
        // The legal name is printed again only when it differs from the shown name ignoring case
        // and surrounding spaces, so a fallback name is never repeated.
        if (!string.IsNullOrWhiteSpace(legalName)
            && !string.Equals(legalName.Trim(), name, StringComparison.OrdinalIgnoreCase))
            b.Wrapped(legalName!);
        if (!string.IsNullOrWhiteSpace(cif)) b.Wrapped("CIF: " + cif!.Trim());
        if (!string.IsNullOrWhiteSpace(address)) b.Wrapped(address!);
    }

    /// <summary>Nombre del usuario con ese id, o <c>null</c> si no existe — el ticket debe poder imprimirse sin él.</summary>
    public static string? UserName(CatalogResponse catalog, string? userId)
        => userId is null ? null : catalog.Users.FirstOrDefault(u => u.Id == userId)?.Name;

    /// <summary>
    /// Desglose por tipo de IVA: base, cuota y total. Por debajo de 48 columnas la tabla se
    /// estrecha (5 / 9 / 9 / 9); con más de un tipo añade una fila de suma.
    /// </summary>
    public static void TaxTable(EscPosBuilder b, IReadOnlyList<SaleTaxBreakdownEntry> breakdown)
    {
        // The narrow layout totals 32 columns, the wide one 48.
        var columns = b.BaseColumns < 48
            ? new[]
            {
                new TableColumn(5, TextAlign.Left),   // IVA
                new TableColumn(9, TextAlign.Right),
                new TableColumn(9, TextAlign.Right),
                new TableColumn(9, TextAlign.Right),
            }
            : new[]
            {
                new TableColumn(9, TextAlign.Left),   // IVA
                new TableColumn(13, TextAlign.Right), // Base
                new TableColumn(13, TextAlign.Right), // Importe IVA
                new TableColumn(13, TextAlign.Right), // Total
            };
        b.Align(TextAlign.Left);
        b.Row(columns, "IVA", "Base", "Cuota", "Total");
        foreach (var entry in breakdown)
            b.Row(columns,
                PrintFormat.Rate(entry.TaxRate),
                PrintFormat.Amount(entry.BaseCents),
                PrintFormat.Amount(entry.TaxCents),
                PrintFormat.Amount(entry.BaseCents + entry.TaxCents));
        // The sum row appears only with two or more rates; with a single rate it would just repeat
        // that row.
        if (breakdown.Count > 1)
            b.Row(columns, "Suma",
                PrintFormat.Amount(breakdown.Sum(e => e.BaseCents)),
                PrintFormat.Amount(breakdown.Sum(e => e.TaxCents)),
                PrintFormat.Amount(breakdown.Sum(e => e.BaseCents + e.TaxCents)));
    }

    /// <summary>LO QUE EL CLIENTE PAGA, en negrita y doble alto (y doble ancho desde 48 columnas).</summary>
    public static void BigTotal(EscPosBuilder b, string label, long cents)
    {
        // Double width is applied only from 48 columns, since on narrower paper the label and
        // amount would not fit on one line.
        b.Align(TextAlign.Left).Bold().Size(b.BaseColumns >= 48, true);
        b.LeftRight(label, PrintFormat.Euros(cents));
        b.NormalSize().Bold(false);
    }
}
