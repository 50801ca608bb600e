using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Printing.EscPos;
using Sales = ElbeVio.Pos.Core.Sales;

namespace ElbeVio.Pos.Printing.Templates;

/// <summary>
/// Muestras autocontenidas para probar una impresora y pintar la vista previa sin datos
/// reales. Son fixtures puros de dominio sobre las plantillas.
/// </summary>
public static class SampleTickets
{
    /// <summary>Número de la muestra — no es un número legal.</summary>
    public const string SampleNumber = "EJEMPLO";

    /// <summary>
    /// Ticket de muestra completo (cañas, hamburguesa con modificador y nota, tarta y copa
    /// de vino) con su desglose de IVA y un cobro en efectivo de 50 €, con o sin QR
    /// Veri*Factu según <paramref name="printQr"/> — la vista previa y el ticket de impresora
    /// son la misma plantilla.
    /// </summary>
    public static SaleTicketInput SaleInput(CatalogResponse? catalog, DateTimeOffset now, bool printQr = true)
    {
        // Without a real catalog the sample uses the built-in one, so the preview always has an
        // issuer, terminal and user.
        var c = catalog ?? SampleCatalog(now);
        // Blank series or installation codes fall back to fixed sample values so SaleBuilder
        // always receives non-empty identifiers.
        var terminal = new Sales.TerminalIdentity(
            string.IsNullOrWhiteSpace(c.Terminal.SeriesCode) ? "C01" : c.Terminal.SeriesCode,
            string.IsNullOrWhiteSpace(c.Terminal.InstallationNumber) ? "ejemplo" : c.Terminal.InstallationNumber,
            c.Restaurant.Cif);
        // The first active user allowed on the till is preferred, then any user; with no users the
        // id becomes "ejemplo", which UserName then does not find, so no attendant line prints.
        var user = c.Users.FirstOrDefault(u => u.IsActive && u.CanUseTpv) ?? c.Users.FirstOrDefault();
        var draft = new Sales.SaleDraft
        {
            // SaleId fijo: la muestra sale siempre igual.
            SaleId = "00000000-0000-4000-8000-00000000e1e1",
            TpvUserId = user?.Id ?? "ejemplo",
            Lines =
            [
                new() { Name = "Caña", Quantity = 2, UnitPriceCents = 250, TaxRate = 10 },
                new()
                {
                    Name = "Hamburguesa de ternera con queso y cebolla caramelizada", Quantity = 1, UnitPriceCents = 1350,
                    TaxRate = 10,
                    Modifiers = [new Sales.SaleModifierDraft("mod_ejemplo", "Queso extra", 150)],
                    Notes = "Poco hecha",
                },
                new() { Name = "Tarta de queso", Quantity = 1, UnitPriceCents = 550, TaxRate = 10 },
                new() { Name = "Copa de vino (Ribera)", Quantity = 1, UnitPriceCents = 420, TaxRate = 21 },
            ],
            Payments = [new Sales.SalePaymentDraft(PaymentMethod.Cash, 2970, 5000)],
        };
        // The sale goes through the real SaleBuilder so the sample's totals and VAT breakdown come
        // from the same code as real sales, not hand-written figures.
        var sale = Sales.SaleBuilder.Build(
            draft,
            terminal,
            new Sales.SaleIssuePosition(now, 1, 1, null),
            "00000000-0000-4000-8000-0000000000e1");
        // Número de muestra: "EJEMPLO" no es legal.
        sale = sale with { Invoice = sale.Invoice with { Number = SampleNumber } };
        // Copy is always false for the sample; only the QR choice follows the caller.
        return new SaleTicketInput(sale, c, Copy: false, PrintQr: printQr);
    }

    /// <summary>Catálogo mínimo de muestra cuando no hay datos reales: restaurante, terminal, un usuario y los ajustes por defecto.</summary>
    public static CatalogResponse SampleCatalog(DateTimeOffset now) => new()
    {
        Restaurant = new CatalogRestaurant
        {
            Id = "ejemplo", Name = "RESTAURANTE DE EJEMPLO", LegalName = "Hostelería de Ejemplo S.L.",
            Cif = "B00000000", Address = "Calle Mayor 1, 28001 Madrid", Timezone = "Europe/Madrid",
            Verifactu = new CatalogVerifactu { SubmissionEnabled = false },
        },
        Terminal = new PosTerminal
        {
            Id = "ejemplo", Name = "Caja 1", Kind = "TILL", SeriesCode = "C01",
            InstallationNumber = "ejemplo-C01",
            Series = new TerminalSeries { Simplified = "TC01", Complete = "FC01", Rectifying = "RC01" },
        },
        Users = [new CatalogUser
        {
            // The placeholder PIN hash is not a real hash of any PIN.
            Id = "ejemplo", Name = "Ana", Role = "CASHIER", AvatarColor = "#E88D35", PinHash = "-",
            CanUseTpv = true, IsActive = true,
        }],
        Tables = Array.Empty<CatalogTable>(),
        Settings = new CatalogSettings
        {
            Currency = "EUR",
            Receipt = new CatalogReceiptSettings { Header = "Tel. 910 000 000", PaperWidth = "80mm" },
            Kitchen = new CatalogKitchenSettings { Template = "DEFAULT" },
        },
        GeneratedAt = now,
    };
}

public static class TestPageTemplate
{
    /// <summary>The € and the Spanish accents: a printer that renders these is on CP858,
    /// so this page is the "did the codepage switch work" check.</summary>
    public const string SpanishCharacters = "€ ñ Ñ á é í ó ú ü Ü ¿ ¡ ç Ç º ª";

    /// <summary>Página de prueba: destino, ancho (columnas y puntos) y ajustes, muestra de glifos CP858, formatos y un código QR — para comprobar cableado y códigos de página, no contenido real.</summary>
    public static void Render(EscPosBuilder b, PrinterSettings settings, string transportDescription,
        DateTimeOffset now, TicketLayoutOptions layout)
    {
        ArgumentNullException.ThrowIfNull(b);
        ArgumentNullException.ThrowIfNull(settings);
        ArgumentNullException.ThrowIfNull(layout);

        b.Align(TextAlign.Center).Bold().Size(true, true).Line("PRUEBA").NormalSize().Bold(false);
        b.Line("ElbeVio POS").Line(PrintFormat.DateTime(now));

        b.Align(TextAlign.Left).Separator();
        b.Wrapped("Destino: " + transportDescription);
        b.Wrapped("Tipo de impresión: " + PrintProfile.ModeName(settings.Mode));
        // The column count shown is b.BaseColumns, the builder's width at normal size, not the
        // width after any size change.
        b.Wrapped($"Papel: {(int)settings.Paper} mm ({b.BaseColumns} columnas)");
        // Ancho en puntos del ticket renderizado como imagen.
        var pixels = Rendering.TicketImageRenderer.WidthFor(b.BaseColumns);
        // Millimetres are derived at 8 dots per mm, e.g. 576 dots print as 72 mm.
        b.Wrapped($"Ancho de impresión: {pixels} puntos ({pixels / 8} mm)");
        b.Wrapped("Cajón al cobrar en efectivo: " + (settings.OpenDrawerOnCash ? "sí" : "no"));
        b.Wrapped("QR VeriFactu: " + (settings.PrintQr ? "sí" : "no"));

        b.Separator('-');
        b.Line("Caracteres (CP858):");
        b.Line(SpanishCharacters);
        b.Line("Precio: 12,50 €  Total: 1.234,56 €");
        b.Separator('-');
        b.Line(Ruler(b.BaseColumns));
        b.LeftRight("Izquierda", "Derecha");
        b.Bold().Line("Negrita").Bold(false);
        b.Size(false, true).Line("Doble alto").NormalSize();
        b.Size(true, false).Line("Doble ancho").NormalSize();
        b.Bold().Size(true, true).Line("Doble tamaño").NormalSize().Bold(false);
        b.Wrapped("Ajuste de línea: este texto largo se parte en varias líneas sin cortar ninguna palabra por la mitad.");

        b.Separator('-');
        // El QR cierra la página.
        b.Align(TextAlign.Center).Line("QR de prueba:");
        b.Qr("https://elbevio.example", layout.QrModuleSize);
        b.Line("Si ves el QR y los acentos, todo OK");
        b.Align(TextAlign.Left).Cut(layout.FeedLinesBeforeCut, CutMode.PartialWithFeed);
    }

    /// <summary>Regla de <paramref name="width"/> columnas (1…9 y 0 en cada decena) para contar el ancho impreso.</summary>
    public static string Ruler(int width)
    {
        var chars = new char[width];
        // Each position shows the last digit of its 1-based index, e.g. width 12 gives
        // "123456789012", so the final digit read tells the printed width.
        for (var i = 0; i < width; i++) chars[i] = (char)('0' + (i + 1) % 10);
        return new string(chars);
    }
}
