namespace ElbeVio.Pos.Printing;

using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Data.Sales;
using ElbeVio.Pos.Printing.Document;
using ElbeVio.Pos.Printing.EscPos;
using ElbeVio.Pos.Printing.Rendering;
using ElbeVio.Pos.Printing.Templates;
using ElbeVio.Pos.Printing.Transports;
using ElbeVio.Pos.Printing.Windows;

/// <summary>
/// La implementación de producción de los puertos de impresión. Compone perfil + renderizador + plantilla +
/// transporte bajo una compuerta que serializa los trabajos (un recibo nunca se parte por la mitad si dos ventas
/// terminan a la vez) y registra cada resultado en el <see cref="PrinterStatusTracker"/>.
/// </summary>
/// <remarks>
/// Cada llamada abre el transporte y lo cierra: el reintento tras "impresora apagada" no arrastra un socket muerto.
/// Una falla de impresión NO lanza excepción — se devuelve como resultado y se registra en el estado; el flujo de venta
/// considera el comprobante igualmente cumplido (el recibo se reimprime desde el historial).
/// </remarks>
public sealed class ReceiptPrinter : IReceiptPrinter, IZReportPrinter, IPreBillPrinter, IOrderTicketPrinter, ITicketPreview
{
    private readonly IPrinterSettingsStore _settings;
    private readonly IPrinterTransportFactory _transports;
    private readonly PrinterStatusTracker _status;
    private readonly PrintingOptions _options;
    private readonly TimeProvider _clock;
    private readonly IWindowsGraphicsPrinter _graphics;
    private readonly SemaphoreSlim _gate = new(1, 1);

    public ReceiptPrinter(
        IPrinterSettingsStore settingsStore,
        IPrinterTransportFactory transports,
        PrinterStatusTracker status,
        PrintingOptions options,
        TimeProvider clock,
        IWindowsGraphicsPrinter graphics)
    {
        _settings = settingsStore;
        _transports = transports;
        _status = status;
        _options = options;
        _clock = clock;
        _graphics = graphics;
    }

    public Task<PrintResult> PrintSaleAsync(StoredSale sale, CatalogResponse catalog, bool copy = false, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(sale);
        ArgumentNullException.ThrowIfNull(catalog);
        // The job name carries the invoice number so the spooler and the status tracker can tell
        // tickets apart.
        return RunAsync("ticket-" + sale.InvoiceNumber, (b, settings, profile) =>
        {
            // The drawer decision reads the payments of the converted sale, the same object the
            // template renders.
            var s = sale.ToSale();
            // Abre el cajón en la impresión original si la venta se pagó en efectivo (copias y reimpresiones no abren:
            // un ticket reimpreso 3 días después no abre el cajón por sí solo).
            if (!copy && settings.OpenDrawerOnCash && s.Payments.Any(p => p.Method == PaymentMethod.Cash))
            {
                // The pulse is added before the template renders, so in ESC/POS mode it goes out
                // at the start of the same job, ahead of the ticket text.
                Drawer(b, profile);
            }
            SaleTicketTemplate.Render(
                b,
                new SaleTicketInput(s, catalog, copy, settings.PrintQr, sale.OrderNumber, sale.SubstitutesInvoiceNumber),
                Layout(profile));
        }, ct);
    }

    public Task<PrintResult> PrintZReportAsync(ZReport z, CatalogResponse catalog, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(z);
        // The context is derived from the report itself; the explicit overload decides between an
        // X count ("arqueo-x") and a Z close ("cierre-z").
        return PrintZReportAsync(z, catalog, ZReportPrintContext.FromExtra(z), ct);
    }

    public Task<PrintResult> PrintZReportAsync(ZReport z, CatalogResponse catalog, ZReportPrintContext context, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(z);
        ArgumentNullException.ThrowIfNull(catalog);
        ArgumentNullException.ThrowIfNull(context);
        var name = context.IsPreview ? "arqueo-x" : "cierre-z";
        return RunAsync(name, (b, _, profile) => ZReportTemplate.Render(b, z, catalog, context, Layout(profile)), ct);
    }

    public Task<PrintResult> PrintPreBillAsync(PreBill bill, CatalogResponse catalog, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(bill);
        return RunAsync(
            "cuenta-" + bill.OrderNumber.ToString(CultureInfo.InvariantCulture),
            (b, _, profile) => PreBillTemplate.Render(b, bill, catalog, Layout(profile)),
            ct);
    }

    public Task<PrintResult> PrintOrderTicketAsync(OrderTicket ticket, CatalogResponse catalog, bool copy, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(ticket);
        return RunAsync(
            OrderTicketJobName(ticket),
            (b, settings, profile) => OrderTicketTemplate.Render(
                b,
                new OrderTicketPrintInput(ticket, copy, PrintQr: settings.PrintQr, TerminalName: catalog?.Terminal.Name),
                Layout(profile)),
            ct);
    }

    public Task<PrintResult> PrintTestAsync(CancellationToken ct = default) =>
        RunAsync("prueba", (b, settings, profile) => this.RenderTestPage(b, settings, profile), ct);

    public Task<PrintResult> OpenDrawerAsync(CancellationToken ct = default) =>
        RunAsync("cajon", (b, _, profile) => Drawer(b, profile), ct);

    // --- ticket-visible preview (no gate / transport I/O) ---

    /// <inheritdoc />
    public Task<TicketPreview> PreviewTestPageAsync(PrinterSettings settings, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(settings);
        // Previews build the same document as a real print but never take the gate or open a
        // transport, so they can run during a print job.
        return Task.FromResult(this.Preview("prueba", settings, (b, profile) => this.RenderTestPage(b, settings, profile)));
    }

    /// <inheritdoc />
    public Task<TicketPreview> PreviewSampleSaleAsync(PrinterSettings settings, CatalogResponse catalog, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(settings);
        var input = SampleTickets.SaleInput(catalog, this._clock.GetLocalNow(), settings.PrintQr);
        return Task.FromResult(this.Preview("ticket-ejemplo", settings, (b, profile) => SaleTicketTemplate.Render(b, input, Layout(profile))));
    }

    /// <inheritdoc />
    public async Task<TicketPreview> PreviewSaleAsync(StoredSale sale, CatalogResponse catalog, bool copy, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(sale);
        ArgumentNullException.ThrowIfNull(catalog);
        // Unlike the test and sample previews, stored sales and order tickets use the saved
        // settings rather than the ones passed in.
        var settings = await this._settings.GetAsync(ct).ConfigureAwait(false);
        return this.Preview(
            "ticket-" + sale.InvoiceNumber,
            settings,
            (b, profile) => SaleTicketTemplate.Render(
                b,
                new SaleTicketInput(sale.ToSale(), catalog, copy, settings.PrintQr, sale.OrderNumber, sale.SubstitutesInvoiceNumber),
                Layout(profile)));
    }

    /// <inheritdoc />
    public async Task<TicketPreview> PreviewOrderTicketAsync(OrderTicket ticket, CatalogResponse catalog, bool copy, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(ticket);
        var settings = await this._settings.GetAsync(ct).ConfigureAwait(false);
        return this.Preview(
            OrderTicketJobName(ticket),
            settings,
            (b, profile) => OrderTicketTemplate.Render(
                b,
                new OrderTicketPrintInput(ticket, copy, PrintQr: settings.PrintQr, TerminalName: catalog?.Terminal.Name),
                Layout(profile)));
    }

    private TicketPreview Preview(string name, PrinterSettings settings, Action<EscPosBuilder, PrintProfile> render)
    {
        var profile = PrintProfile.From(settings, this._options);
        var b = NewBuilder(profile);
        render(b, profile);
        var image = RenderImage(b.Document);
        return new TicketPreview(name, image, b.ToPreviewText(), profile);
    }

    /// <summary>Nombre estable del trabajo de impresión del pedido: número de pedido y, si lo hay, número de factura.</summary>
    private static string OrderTicketJobName(OrderTicket ticket)
    {
        var invoice = ticket.Invoice;
        // Without an invoice the name is just "pedido-" plus the order number, e.g. order 42 with
        // invoice A-7 gives "pedido-42-A-7", without it "pedido-42".
        var suffix = invoice is null ? string.Empty : "-" + invoice.Number;
        return "pedido-" + ticket.Order.OrderNumber.ToString(CultureInfo.InvariantCulture) + suffix;
    }

    private void RenderTestPage(EscPosBuilder b, PrinterSettings settings, PrintProfile profile)
    {
        string target;
        try
        {
            // Only the description is read; a misconfigured transport prints its error message on
            // the test page instead of failing the job.
            target = this._transports.Create(settings).Description;
        }
        catch (PrinterTransportException ex)
        {
            target = ex.Message;
        }

        TestPageTemplate.Render(b, settings, target, this._clock.GetLocalNow(), Layout(profile));
    }

    // --- engine ---

    private async Task<PrintResult> RunAsync(string name, Action<EscPosBuilder, PrinterSettings, PrintProfile> render, CancellationToken ct)
    {
        // Waiting on the gate honours cancellation; if cancelled here the gate was never taken, so
        // the finally that releases it is not reached.
        await this._gate.WaitAsync(ct).ConfigureAwait(false);
        PrintResult result;
        try
        {
            // Settings are read inside the gate so every job uses the settings current when it
            // actually runs.
            var settings = await this._settings.GetAsync(ct).ConfigureAwait(false);
            var profile = PrintProfile.From(settings, this._options);
            var b = NewBuilder(profile);
            render(b, settings, profile);
            await this.SendAsync(name, b, settings, profile, ct).ConfigureAwait(false);
            result = new PrintResult(true);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            throw;
        }
        catch (PrinterTransportException ex)
        {
            result = new PrintResult(false, ex.Message);
        }
        catch (Exception ex)
        {
            result = new PrintResult(false, "Error de impresión: " + ex.Message);
        }
        finally
        {
            // Released before reporting status, so a slow status listener cannot hold up the next
            // print job.
            this._gate.Release();
        }

        // Every outcome, success or failure, is reported, so the status reflects the most recent
        // attempt.
        this._status.Report(result);
        return result;
    }

    /// <summary>
    /// El modo realmente usado en este envío: el de red no acepta comandos de cola de Windows, así que siempre es ráster.
    /// Público y puro para que la decisión quede fijada en tests.
    /// </summary>
    public static PrintMode EffectiveMode(PrinterSettings settings, PrintProfile profile)
    {
        ArgumentNullException.ThrowIfNull(settings);
        ArgumentNullException.ThrowIfNull(profile);
        // Network printers get raster images instead of driver printing; every other combination
        // keeps the profile's mode unchanged.
        return profile.Mode == PrintMode.WindowsDriver && settings.Kind == PrinterTransportKind.Network
            ? PrintMode.EscPosImage
            : profile.Mode;
    }

    private async Task SendAsync(string name, EscPosBuilder b, PrinterSettings settings, PrintProfile profile, CancellationToken ct)
    {
        var mode = EffectiveMode(settings, profile);
        var document = b.Document;

        if (mode == PrintMode.EscPosText)
        {
            // Comandos nativos: el pulso del cajón viaja dentro del mismo trabajo.
            var raw = b.ToArray();
            await this._transports.Create(settings).SendAsync(new PrintJob(name, raw, b.ToPreviewText()), ct).ConfigureAwait(false);
            return;
        }

        // Both the Windows-driver path and the raster path need the rendered image, so it is built
        // once here.
        var image = RenderImage(document);

        // Por el controlador de Windows el pulso del cajón va en un trabajo RAW aparte, antes del ticket, y el ticket
        // se imprime por GDI. Si el documento solo abre el cajón, un fallo del pulso se informa como error.
        if (mode == PrintMode.WindowsDriver && settings.Kind == PrinterTransportKind.WindowsSpooler)
        {
            // A document with no printable content is a drawer-only job, so a failed pulse must
            // surface as an error instead of being ignored.
            await this.SendDrawerPulsesAsync(name, document, settings, drawerOnly: !document.HasPrintableContent, ct).ConfigureAwait(false);
            // Height zero means nothing to print; the drawer pulse above is then the whole job.
            if (image.Height > 0)
            {
                await this._graphics.PrintAsync(settings.WindowsPrinterName ?? string.Empty, image, name, ct).ConfigureAwait(false);
            }

            return;
        }

        var raster = EscPosRasterRenderer.Render(document, image, profile.CancelKanjiMode);
        // The PNG is attached only when there is an image, leaving it null for drawer-only
        // documents.
        var job = new PrintJob(name, raster, b.ToPreviewText()) { Png = image.Height > 0 ? image.ToPng(scale: 1) : null };
        await this._transports.Create(settings).SendAsync(job, ct).ConfigureAwait(false);
    }

    private async Task SendDrawerPulsesAsync(string name, TicketDocument document, PrinterSettings settings, bool drawerOnly, CancellationToken ct)
    {
        var pulses = document.DrawerPulses;
        if (pulses.Count == 0)
        {
            return;
        }

        // Each recorded pulse becomes its own command bytes, concatenated into one RAW job.
        var raw = pulses.SelectMany(EscPosTextRenderer.DrawerPulse).ToArray();
        try
        {
            await this._transports.Create(settings)
                .SendAsync(new PrintJob(name + "-cajon", raw, "[cajon]"), ct)
                .ConfigureAwait(false);
        }
        catch (PrinterTransportException) when (!drawerOnly)
        {
            // La cola descarta los comandos ESC/POS: el ticket se imprime igualmente (venta cumplida) y
            // el cajón se puede abrir manualmente.
        }
        catch (PrinterTransportException ex)
        {
            throw new PrinterTransportException(
                "No se pudo abrir el cajón por el controlador de Windows (" + ex.Message + "). Actívalo en las preferencias del " +
                "controlador («Abrir cajón» / «Cash drawer») o prueba el modo «Imagen ESC/POS».",
                ex);
        }
    }

    /// <summary>Rasteriza el documento a imagen.</summary>
    private static TicketImage RenderImage(TicketDocument document) =>
        TicketImageRenderer.Render(document);

    private static EscPosBuilder NewBuilder(PrintProfile profile) =>
        new EscPosBuilder(profile.Paper, profile.Columns).Initialize(profile.CodePageTable, profile.CancelKanjiMode);

    private static void Drawer(EscPosBuilder b, PrintProfile profile)
    {
        // The third argument is the off time passed alongside the profile's on time for every
        // pulse.
        b.OpenDrawer(profile.DrawerPin, profile.DrawerOnTime, 250);
        if (profile.DrawerBothPins)
        {
            // With both pins enabled the second pulse goes to the other connector: if the first
            // one was Pin2, Pin5 follows, and vice versa.
            b.OpenDrawer(profile.DrawerPin == DrawerPin.Pin2 ? DrawerPin.Pin5 : DrawerPin.Pin2, profile.DrawerOnTime, 250);
        }
    }

    private static TicketLayoutOptions Layout(PrintProfile profile) => new()
    {
        Paper = profile.Paper,
        QrModuleSize = profile.QrModuleSize,
        QrEnvironment = profile.QrEnvironment,
        FeedLinesBeforeCut = profile.FeedLinesBeforeCut,
    };
}
