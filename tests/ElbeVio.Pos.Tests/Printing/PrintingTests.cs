/*
 * Tests receipt printing against the real data and printing registrations sharing one temporary
 * data folder. Each test issues a real cash sale, prints it through the resolved printer services
 * and inspects what lands in the prints folder or on a loopback TCP socket: the text rendering,
 * the raw .bin job and, in image mode, a PNG. IssueSaleAsync and Catalog supply matching sale and
 * catalog data, the fixed clock keeps dates stable, and Build can create fresh providers over the
 * same folder to check that printer settings survive a reload.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Numbering;
using ElbeVio.Pos.Core.Sales;
using ElbeVio.Pos.Data;
using ElbeVio.Pos.Data.Cash;
using ElbeVio.Pos.Data.Sales;
using ElbeVio.Pos.Data.Storage;
using ElbeVio.Pos.Printing;
using ElbeVio.Pos.Printing.Templates;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;

namespace ElbeVio.Pos.Tests.Printing;

/// <summary>Printing as the program joins it: AddPosData and AddPosPrinting on one data folder, real issued sales and cash sessions.</summary>
public sealed class PrintingTests : IAsyncLifetime
{
    private const string Cif = "B12345674";
    /// <summary>
    /// A fixed instant at UTC+1; FixedClock returns it and derives the local time zone from its
    /// offset.
    /// </summary>
    private static readonly DateTimeOffset Now = new(2026, 3, 10, 10, 0, 0, TimeSpan.FromHours(1));
    /// <summary>
    /// A new folder name per class instance; xUnit creates one instance per test, so tests never
    /// share a database or prints folder.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "elbevio-print-" + Guid.NewGuid().ToString("N"));
    private ServiceProvider _services = null!;

    /// <summary>
    /// The folder the file transport writes jobs to, which is also the default FileDirectory
    /// asserted in the settings test.
    /// </summary>
    private string Prints => Path.Combine(_dir, "prints");

    private T Get<T>() where T : notnull => _services.GetRequiredService<T>();

    /// <summary>
    /// Builds the services, creates the local database, then stores a pairing whose terminal and
    /// restaurant CIF match Catalog().
    /// </summary>
    public async Task InitializeAsync()
    {
        _services = Build();
        await _services.InitializePosDataAsync();
        await Get<IDeviceStore>().SavePairingAsync(new PairResponse
        {
            DeviceId = "dev-1",
            DeviceToken = "token",
            Terminal = Catalog().Terminal,
            Restaurant = new PairRestaurant { Id = "r1", Slug = "casa", Name = "Casa Elbe", Cif = Cif },
            ServerTime = Now,
        });
    }

    public async Task DisposeAsync()
    {
        // Pooled database connections are cleared before the provider is disposed and the folder
        // is deleted.
        Get<PosDatabase>().ClearPool();
        await _services.DisposeAsync();
        Directory.Delete(_dir, recursive: true);
    }

    /// <summary>
    /// Every call makes an independent provider over the same folder, so a second provider only
    /// sees what was written to disk.
    /// </summary>
    private ServiceProvider Build()
    {
        var services = new ServiceCollection();
        services.AddSingleton<TimeProvider>(new FixedClock(Now));
        services.AddPosData(o =>
        {
            o.DataDirectory = _dir;
            o.DevMasterKeyPath = Path.Combine(_dir, "dev", "master.key");
        });
        services.AddPosPrinting(o => o.DataDirectory = _dir);
        return services.BuildServiceProvider();
    }

    [Fact]
    public async Task Sale_ticket_goes_to_a_file_with_lines_vat_totals_and_payments_and_the_copy_says_copia()
    {
        var sale = await IssueSaleAsync();
        var printer = Get<IReceiptPrinter>();

        Assert.True((await printer.PrintSaleAsync(sale, Catalog())).Ok);
        Assert.True((await printer.PrintSaleAsync(sale, Catalog(), copy: true)).Ok);

        // Ordinal sort of the file names; the assertions rely on the original, printed first,
        // being jobs[0].
        var jobs = Directory.GetFiles(Prints, "*-ticket-*.txt").Order().ToArray();
        Assert.Equal(2, jobs.Length);
        var original = await File.ReadAllTextAsync(jobs[0]);
        Assert.Contains("FACTURA SIMPLIFICADA", original);
        Assert.Contains("Nº " + sale.InvoiceNumber, original);
        Assert.Matches(@"  2 Caña\s+5,00", original);
        Assert.Matches(@"  1 Copa de vino\s+4,20", original);
        // 10% group: Caña 2 × 250 plus tarta 100 gives 600 gross, 545 base and 55 VAT.
        Assert.Matches(@"10%\s+5,45\s+0,55\s+6,00", original);
        // 21% group: 420 gross splits into 347 base and 73 VAT.
        Assert.Matches(@"21%\s+3,47\s+0,73\s+4,20", original);
        Assert.Contains("1 0 , 2 0", original);            // TOTAL 10,20 € at double width
        Assert.Matches(@"Efectivo\s+10,20", original);
        // 2000 paid against a 1020 total leaves 980 change.
        Assert.Matches(@"Cambio\s+9,80", original);
        Assert.DoesNotContain("COPIA", original);
        Assert.Contains("[cajon: pulso pin 2]", original);
        var copy = await File.ReadAllTextAsync(jobs[1]);
        // Splitting on the marker yields one more piece than there are markers, so this checks for
        // exactly two.
        Assert.Equal(2, copy.Split("*** COPIA ***").Length - 1);
        Assert.DoesNotContain("[cajon", copy);
        // The raw job is CP858 ESC/POS: 'ñ' is byte 0xA4 and the cash original opens the drawer (ESC p).
        var bin = await File.ReadAllBytesAsync(Path.ChangeExtension(jobs[0], ".bin"));
        Assert.Contains((byte)0xA4, bin);
        // ESC p with pin 0 and pulse times 25 and 250, the drawer kick the text marks as pin 2.
        Assert.True(bin.AsSpan().IndexOf(new byte[] { 0x1B, (byte)'p', 0, 25, 250 }) >= 0);
    }

    [Fact]
    public async Task Image_mode_renders_a_png_with_the_verifactu_qr_only_when_verifactu_is_active()
    {
        var sale = await IssueSaleAsync();
        var store = Get<IPrinterSettingsStore>();
        // Reads the stored settings and changes only the mode, keeping transport and paper as they
        // were.
        await store.SaveAsync(await store.GetAsync() with { Mode = PrintMode.EscPosImage });
        var printer = Get<IReceiptPrinter>();
        var inactive = Catalog();
        // Identical to the inactive catalog except that Verifactu submission is enabled and was
        // activated a day before Now.
        var active = inactive with
        {
            Restaurant = inactive.Restaurant with { Verifactu = new CatalogVerifactu { SubmissionEnabled = true, ActivatedAt = Now.AddDays(-1) } },
        };

        Assert.True((await printer.PrintSaleAsync(sale, active)).Ok);
        // The copy uses the inactive catalog, so only jobs[0] carries a QR.
        Assert.True((await printer.PrintSaleAsync(sale, inactive, copy: true)).Ok);

        var jobs = Directory.GetFiles(Prints, "*-ticket-*.png").Order().ToArray();
        Assert.Equal(2, jobs.Length);
        var text = await File.ReadAllTextAsync(Path.ChangeExtension(jobs[0], ".txt"));
        Assert.Contains("[QR M, modulo 5]", text);
        // Whitespace is stripped because the URL may be wrapped across several lines in the text
        // rendering.
        Assert.Contains(VerifactuQr.ProductionBaseUrl + "?nif=" + Cif + "&numserie=" + sale.InvoiceNumber, Regex.Replace(text, @"\s", string.Empty));
        using var withQr = SKBitmap.Decode(jobs[0]);
        using var withoutQr = SKBitmap.Decode(jobs[1]);
        // 576 dots is the default 80 mm paper width; 576 / 8 gives the 72 bytes per raster row.
        Assert.Equal(576, withQr.Width);
        // The QR block is at least 240 dots high; the copy has no QR and two COPIA lines more.
        Assert.True(withQr.Height - withoutQr.Height >= 240);
        // Raster job: ESC @, the drawer pulse marked at row 0, then GS v 0 bands of 72 bytes a row.
        var bin = await File.ReadAllBytesAsync(Path.ChangeExtension(jobs[0], ".bin"));
        // GS v 0 header fields: mode 0, width 72 bytes (low, high) and a band height of 128 rows
        // (low, high).
        Assert.Equal(new byte[] { 0x1B, 0x40, 0x1B, (byte)'p', 0, 25, 250, 0x1D, (byte)'v', 0x30, 0, 72, 0, 128, 0 }, bin[..15]);
    }

    [Fact]
    public async Task Network_print_reaches_a_loopback_listener_byte_for_byte_and_a_closed_port_fails_without_throwing()
    {
        var sale = await IssueSaleAsync();
        var printer = Get<IReceiptPrinter>();
        var store = Get<IPrinterSettingsStore>();
        var file = await store.GetAsync();
        Assert.True((await printer.PrintSaleAsync(sale, Catalog())).Ok);
        // First job over the default file transport; its .bin is the reference for the network
        // job.
        var expected = await File.ReadAllBytesAsync(Assert.Single(Directory.GetFiles(Prints, "*.bin")));

        // Port 0 lets the OS choose a free loopback port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        await store.SaveAsync(file with { Kind = PrinterTransportKind.Network, Host = "127.0.0.1", Port = port });
        // Started before printing so the accept is pending; it completes only when the printer
        // closes the connection.
        var received = ReceiveAsync(listener);
        Assert.True((await printer.PrintSaleAsync(sale, Catalog())).Ok);
        Assert.Equal(expected, await received);
        listener.Stop();

        // The listener is stopped, so the connect is refused and the failure must come back as a
        // result, not an exception.
        var result = await printer.PrintSaleAsync(sale, Catalog());
        Assert.False(result.Ok);
        Assert.StartsWith($"No se puede conectar con la impresora 127.0.0.1:{port}", result.Error);
        // The status provider reflects the last failure with the same message as the result.
        Assert.Equal((false, result.Error), (Get<IPrinterStatusProvider>().Current.Ok, Get<IPrinterStatusProvider>().Current.Message));
    }

    [Fact]
    public async Task Z_report_of_a_closed_session_and_a_pre_bill_print()
    {
        await IssueSaleAsync();
        var register = Get<ICashRegister>();
        // The counted 2020 equals the expected cash: 1000 opening float plus the 1020 cash sale.
        var closed = await register.CloseAsync("u1", 2020);
        var session = await register.GetSessionAsync(closed.Event.CashSessionId);

        // The session was just closed by this register, so it is expected to exist.
        Assert.True((await Get<IZReportPrinter>().PrintZReportAsync(closed.ZReport, Catalog(), ZReportPrintContext.FromSession(session!))).Ok);
        var z = await File.ReadAllTextAsync(Assert.Single(Directory.GetFiles(Prints, "*-cierre-z.txt")));
        Assert.Contains("CIERRE DE CAJA (Z)", z);
        Assert.Matches(@"Fondo inicial\s+10,00", z);
        Assert.Matches(@"Efectivo esperado\s+20,20", z);

        var bill = new PreBill
        {
            OrderId = "o1", OrderNumber = 12, TableName = "4", Guests = 2,
            Restaurant = new PreBillRestaurant { Name = "Casa Elbe", Cif = Cif },
            PrintedAt = Now,
            Lines = [new PreBillLine { Name = "Menú del día", Quantity = 2, UnitPriceCents = 1200, TotalCents = 2400 }],
            SubtotalCents = 2400, TotalCents = 2400,
            TaxBreakdown = [new SaleTaxBreakdownEntry { TaxRate = 10, BaseCents = 2182, TaxCents = 218 }],
        };
        Assert.True((await Get<IPreBillPrinter>().PrintPreBillAsync(bill, Catalog())).Ok);
        var pre = await File.ReadAllTextAsync(Assert.Single(Directory.GetFiles(Prints, "*-cuenta-12.txt")));
        Assert.Contains("CUENTA - NO ES FACTURA", pre);
        Assert.Contains("Mesa 4", pre);
        Assert.Contains("Menú del día", pre);
        // Only the first 20 characters are checked, so wrapping later in the legend does not
        // matter.
        Assert.Contains(PreBillTemplate.DefaultLegend[..20], pre);
    }

    [Fact]
    public async Task Settings_store_saves_and_reloads_and_a_corrupt_file_gives_the_defaults()
    {
        var saved = await Get<IPrinterSettingsStore>().GetAsync() with
        {
            Kind = PrinterTransportKind.Network, Host = "127.0.0.1", Port = 9101, Paper = PaperWidth.Mm58, Mode = PrintMode.EscPosImage, Columns = 32,
        };
        await Get<IPrinterSettingsStore>().SaveAsync(saved);
        var path = Path.Combine(_dir, "printer.json");
        Assert.Contains("\"kind\": \"Network\"", await File.ReadAllTextAsync(path));

        // A fresh provider must read back exactly the saved settings from printer.json.
        await using (var again = Build())
            Assert.Equal(saved, await again.GetRequiredService<IPrinterSettingsStore>().GetAsync());

        // Truncated JSON; the store must fall back to defaults rather than fail.
        await File.WriteAllTextAsync(path, "{\"kind\": \"Network\", \"port\": ");
        await using (var corrupt = Build())
        {
            var defaults = await corrupt.GetRequiredService<IPrinterSettingsStore>().GetAsync();
            Assert.Equal((PrinterTransportKind.File, Prints, PaperWidth.Mm80, PrintMode.EscPosText, 9100),
                (defaults.Kind, defaults.FileDirectory, defaults.Paper, defaults.Mode, defaults.Port));
        }
    }

    /// <summary>A cash session opened with 10,00 € and one cash sale of 10,20 € paid with 20,00 €, as stored by Data.</summary>
    private async Task<StoredSale> IssueSaleAsync()
    {
        // Opens a session with a 1000-cent float; called once per test, before the sale.
        await Get<ICashRegister>().OpenAsync("u1", 1000);
        // Lines total 500 + 100 + 420 = 1020 cents, paid in cash with 2000.
        var issued = await Get<ISaleIssuer>().IssueAsync(new SaleDraft
        {
            SaleId = PosIds.New(),
            TpvUserId = "u1",
            OrderType = SaleOrderType.Counter,
            Lines =
            [
                new SaleLineDraft { ProductId = "p1", Name = "Caña", Quantity = 2, UnitPriceCents = 250, TaxRate = 10 },
                new SaleLineDraft { ProductId = "p2", Name = "Tarta de queso", Quantity = 1, UnitPriceCents = 100, TaxRate = 10 },
                new SaleLineDraft { ProductId = "p3", Name = "Copa de vino", Quantity = 1, UnitPriceCents = 420, TaxRate = 21 },
            ],
            Payments = [new SalePaymentDraft(PaymentMethod.Cash, 1020, 2000)],
        });
        // Reloaded from the sales store so the printers get the sale in its stored form, including
        // the invoice number.
        return (await Get<ISalesStore>().GetAsync(issued.Sale.SaleId))!;
    }

    private static CatalogResponse Catalog()
    {
        // Sample catalog with the restaurant, terminal series A1 and user u1 aligned to the
        // pairing and the drafts.
        var sample = SampleTickets.SampleCatalog(Now);
        return sample with
        {
            Restaurant = sample.Restaurant with { Name = "Casa Elbe", Cif = Cif },
            Terminal = sample.Terminal with { Id = "term-1", SeriesCode = "A1", Series = InvoiceNumbering.TerminalSeriesSet("A1") },
            Users = [sample.Users[0] with { Id = "u1" }],
        };
    }

    private static async Task<byte[]> ReceiveAsync(TcpListener listener)
    {
        using var client = await listener.AcceptTcpClientAsync();
        using var memory = new MemoryStream();
        // Reads until the client closes its side, so the returned bytes are the whole job.
        await client.GetStream().CopyToAsync(memory);
        return memory.ToArray();
    }

    private sealed class FixedClock(DateTimeOffset now) : TimeProvider
    {
        public override DateTimeOffset GetUtcNow() => now.ToUniversalTime();
        /// <summary>
        /// A custom zone at the fixed offset, so local times on tickets come out the same on any
        /// machine.
        /// </summary>
        public override TimeZoneInfo LocalTimeZone => TimeZoneInfo.CreateCustomTimeZone("CET", now.Offset, "CET", "CET");
    }
}
