using ElbeVio.Pos.App.ViewModels;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Cash;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Permissions;
using ElbeVio.Pos.Core.Sales;
using ElbeVio.Pos.Data.Cash;
using ElbeVio.Pos.Data.Sales;
using ElbeVio.Pos.Printing;
using ElbeVio.Pos.Sync;
using Microsoft.Extensions.Logging;

namespace ElbeVio.Pos.App.Services;

/// <summary>Flujo de cobro y cierre del TPV.</summary>
/// <remarks>
/// Emitir = escribir en la base local y poner en cola el evento de venta; la
/// impresión del ticket es aparte y sus fallos no revierten una venta ya emitida. Abrir el cajón
/// según el método de pago y el ajuste tiene su propio entrypoint
/// (<see cref="OpenDrawerForAsync"/>): la venta y el ticket no lo llevan dentro.
/// </remarks>
public sealed class CheckoutService
{
    /// <summary>Importes rápidos de la apertura de caja con un toque: son sólo atajos editables; el cajero siempre puede teclearlo.</summary>
    public static readonly long[] OpeningQuickAmounts = [5_000, 10_000, 15_000, 20_000];

    private readonly ISaleIssuer issuer;
    private readonly ISalesStore sales;
    private readonly ICatalogService catalog;
    private readonly IReceiptPrinter printer;
    private readonly IZReportPrinter zPrinter;
    private readonly IPreBillPrinter preBillPrinter;
    private readonly IServerOrdersService serverOrders;
    private readonly ISyncEngine sync;
    private readonly ICashRegister cash;
    private readonly IOverlayService overlay;
    private readonly PosSession session;
    private readonly ITicketInvoicer ticketInvoicer;
    private readonly IPrinterSettingsStore printerSettings;
    private readonly PosPreferences preferences;
    private readonly InvoiceCustomerService invoiceCustomers;
    private readonly ILogger<CheckoutService> log;

    /// <summary>Las preferencias del TPV.</summary>
    public PosPreferences Preferences => preferences;

    public CheckoutService(
        ISaleIssuer issuer,
        ISalesStore sales,
        ICatalogService catalog,
        IReceiptPrinter printer,
        IZReportPrinter zPrinter,
        IPreBillPrinter preBillPrinter,
        IServerOrdersService serverOrders,
        ISyncEngine sync,
        ICashRegister cash,
        IOverlayService overlay,
        PosSession session,
        ITicketInvoicer ticketInvoicer,
        IPrinterSettingsStore printerSettings,
        PosPreferences preferences,
        InvoiceCustomerService invoiceCustomers,
        ILogger<CheckoutService> log)
    {
        this.issuer = issuer;
        this.sales = sales;
        this.catalog = catalog;
        this.printer = printer;
        this.zPrinter = zPrinter;
        this.preBillPrinter = preBillPrinter;
        this.serverOrders = serverOrders;
        this.sync = sync;
        this.cash = cash;
        this.overlay = overlay;
        this.session = session;
        this.ticketInvoicer = ticketInvoicer;
        this.printerSettings = printerSettings;
        this.preferences = preferences;
        this.invoiceCustomers = invoiceCustomers;
        this.log = log;
    }

    /// <summary>
    /// Factura el ticket <paramref name="ticketSaleId"/> (ADR-002) a nombre de la
    /// persona usuaria con sesión. Precondición: la persona usuaria tiene el permiso y el
    /// servidor tiene subida la configuración (secuencia y sello).
    /// </summary>
    public async Task<TicketInvoiceResult?> InvoiceTicketAsync(
        string ticketSaleId,
        InvoiceRecipient recipient,
        string? performedBy = null,
        string? customerId = null,
        CancellationToken ct = default)
    {
        try
        {
            // RequireUser sits inside the try so a missing session surfaces as an alert and a
            // Failed result, assuming it throws a PosException.
            var user = session.RequireUser();
            return await overlay.RunWithProgressAsync(
                "Facturando el ticket",
                () => ticketInvoicer.InvoiceTicketAsync(ticketSaleId, recipient, user.Id, customerId, ct)).ConfigureAwait(true);
        }
        catch (PosException ex)
        {
            await overlay.AlertAsync("No se ha podido facturar el ticket", ex.Message).ConfigureAwait(true);
            // Failures return null rather than rethrowing, after the alert has already been shown.
            return null;
        }
    }

    /// <summary>
    /// Lo que no es una <see cref="PosException"/>, un error de la API ni una cancelación es
    /// inesperado: se envuelve en una PosException genérica.
    /// </summary>
    private static bool IsUnexpected(Exception ex) => ex is not (PosException or PosApiException or OperationCanceledException);

    private PosException Unexpected(Exception ex, string saleId)
    {
        log.LogError(ex, "Fallo inesperado al emitir {SaleId}", saleId);
        return new PosException(
            "ISSUE_FAILED",
            $"No se ha podido completar la emisión ({ex.Message}). Vuelve a intentarlo: si ya se hubiera emitido no se duplica (es el mismo documento). Si se repite, avisa a soporte.",
            ex);
    }

    /// <summary>
    /// Abre el cajón del dispositivo si el método de pago de la venta lo pide y el ajuste está
    /// activo. Nunca lanza: un local sin cajón cableado sigue cobrando.
    /// </summary>
    public async Task<PrintResult> OpenDrawerForAsync(Sale sale, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(sale);

        try
        {
            // The drawer opens if any payment is cash, including a split payment where cash is
            // only part of the total.
            var hasCash = sale.Payments.Any(p => p.Method == PaymentMethod.Cash);
            if (!hasCash)
            {
                // Returning Ok when nothing needs opening lets callers treat "no drawer needed"
                // the same as "drawer opened".
                return new PrintResult(true, null); // sin efectivo no se abre el cajón
            }

            var pos = await printerSettings.GetAsync(ct).ConfigureAwait(true);
            if (!pos.OpenDrawerOnCash)
            {
                return new PrintResult(true, null); // el ajuste está apagado
            }

            // The printer call runs on the thread pool so device I/O does not block the UI thread;
            // the catch below turns any failure, cancellation included, into a failed result.
            return await Task.Run(() => printer.OpenDrawerAsync(ct), ct).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            // Un fallo del cajón no detiene el flujo: el cajón es accesorio.
            log.LogWarning(ex, "No se pudo abrir el cajon");
            return new PrintResult(false, ex.Message);
        }
    }

    public async Task<IssuedSale> IssueLocalAsync(SaleDraft draft, CancellationToken ct = default)
    {
        // The retry after opening the cash session reuses this same draft, so the sale id stays
        // fixed and a second attempt yields the same document instead of a duplicate sale.
        var fixedDraft = draft; // local: la lambda la captura (ADR-008)
        try
        {
            // Emitir y cobrar = persona con sesión, con turno de caja abierto,
            // precondición del servidor. Si no hay caja abierta se ofrece abrirla
            // con un toque y se reintenta: el cajero no pierde el cobro.
            return await overlay.RunWithProgressAsync(
                "Cobrando en la caja",
                () => issuer.IssueAsync(fixedDraft, ct)).ConfigureAwait(true);
        }
        catch (NoOpenCashSessionException)
        {
            // A false answer covers both a cancelled prompt and a failed open or missing
            // permission; callers get null here and must treat it as "not charged".
            if (!await AskToOpenCashAsync("Para cobrar hay que abrir la caja con el fondo inicial del cajón.").ConfigureAwait(true))
                return null!;

            // Only one retry: if the session is still not open, this second
            // NoOpenCashSessionException is not caught by the sibling handlers and propagates to
            // the caller.
            return await overlay.RunWithProgressAsync(
                "Cobrando en la caja",
                () => issuer.IssueAsync(fixedDraft, ct)).ConfigureAwait(true);
        }
        catch (Exception ex) when (IsUnexpected(ex))
        {
            // Known POS, API and cancellation errors pass through untouched; anything else is
            // logged with the sale id and rewrapped with a message telling the cashier a retry
            // will not duplicate the sale.
            throw Unexpected(ex, draft.SaleId);
        }
    }

    /// <summary>
    /// Si hay permiso de abrir caja, pregunta y abre (false si canceló o no pudo). Sin permiso,
    /// avisa de qué falta.
    /// </summary>
    public async Task<bool> AskToOpenCashAsync(string message)
    {
        if (!session.Can(TpvAction.OpenSession))
        {
            await overlay.AlertAsync("No hay caja abierta", $"{message} {UserText.MissingPermission(TpvAction.OpenSession)}")
                .ConfigureAwait(true);
            return false;
        }

        if (!await overlay.ConfirmAsync("No hay caja abierta", message, "Abrir caja", danger: false).ConfigureAwait(true))
        {
            return false;
        }

        return await OpenCashAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Abre la caja con el fondo declarado por <b>el mismo cajero sesionado</b>.
    /// Cancelar no abre.
    /// </summary>
    public async Task<bool> OpenCashAsync()
    {
        var user = session.RequireUser();
        var dialog = new AmountDialogViewModel(
            "Abrir caja",
            "Efectivo con el que empieza el cajón (fondo de cambio).",
            "Abrir caja",
            quickAmounts: OpeningQuickAmounts,
            countCash: previous => overlay.ShowAsync(new CashCountDialogViewModel(
                "Contar el fondo de caja",
                previous)));
        // A null result means the dialog was cancelled, and then no cash session is opened.
        if (await overlay.ShowAsync(dialog).ConfigureAwait(true) is not { } cents)
        {
            return false;
        }

        try
        {
            // The count confirmed in the counting dialog is passed along with the typed amount; it
            // may be null if the cashier never opened that dialog.
            await cash.OpenAsync(user.Id, cents, dialog.ConfirmedCount).ConfigureAwait(true);
            overlay.Toast($"Caja abierta con {ElbeVio.Pos.Core.Money.FromCents(cents)} de fondo", ToastKind.Success);
            // The new cash session is queued locally; sync is started without waiting so the
            // cashier can keep working.
            KickSync();
            return true;
        }
        catch (PosException ex)
        {
            await overlay.AlertAsync("No se pudo abrir la caja", ex.Message).ConfigureAwait(true);
            return false;
        }
    }

    /// <summary>
    /// Imprime el ticket que ya está en la base local frente al snapshot de catálogo. No vuelve a
    /// emitir: reimprimir un ticket antiguo no genera una venta nueva.
    /// </summary>
    public async Task<PrintResult> PrintSaleAsync(string saleId, bool copy, CancellationToken ct = default)
    {
        try
        {
            if (await sales.GetAsync(saleId, ct).ConfigureAwait(true) is not { } stored)
            {
                return new PrintResult(false, "No se encuentra el ticket en la base local.");
            }

            if (await catalog.GetLocalAsync(ct).ConfigureAwait(true) is not { } snapshot)
            {
                return new PrintResult(false, "Falta el catálogo (datos del restaurante) para imprimir.");
            }

            var result = await Task.Run(() => printer.PrintSaleAsync(stored, snapshot, copy, ct), ct).ConfigureAwait(true);
            // The ticket is marked as printed only after a successful print, so a failed print can
            // be retried and still shows as pending.
            if (result.Ok)
            {
                await sales.MarkPrintedAsync(saleId, ct).ConfigureAwait(true);
            }

            return result;
        }
        catch (Exception ex)
        {
            log.LogWarning(ex, "Fallo al imprimir el ticket {SaleId}", saleId);
            return new PrintResult(false, ex.Message);
        }
    }

    /// <summary>
    /// Cobro de una cuenta del servidor con el diálogo de cobro. Si no hay caja
    /// abierta se ofrece abrirla y se reintenta con el mismo borrador, así que no se cobra dos veces.
    /// </summary>
    public async Task<PaymentOutcome?> ChargeServerAccountAsync(OpenOrder order, string title, string subtitle)
    {
        ArgumentNullException.ThrowIfNull(order);
        if (!session.Can(TpvAction.MarkPaid))
        {
            await overlay.AlertAsync("Cobrar cuenta", UserText.MissingPermission(TpvAction.MarkPaid)).ConfigureAwait(true);
            return null;
        }

        // The draft, with its sale id, is built once outside the charge callback, so every retry
        // inside the dialog charges the same document.
        var draft = ServerOrdersViewModel.BuildDraft(order, session.RequireUser().Id);
        // This callback returns null when the cashier declines to open the cash session, leaving
        // the payment dialog to handle an uncharged result.
        var dialog = new PaymentViewModel(title, draft, async d =>
        {
            try
            {
                try
                {
                    return await serverOrders.ChargeServerOrderAsync(d).ConfigureAwait(true);
                }
                catch (NoOpenCashSessionException)
                {
                    // Mismo camino que el cobro de venta: abrir la caja y reintentar, con la
                    // clave de emisión fija (el mismo documento, no se factura dos veces).
                    if (!await AskToOpenCashAsync("Para cobrar hay que abrir la caja con el fondo inicial del cajón.").ConfigureAwait(true))
                        return null;

                    return await serverOrders.ChargeServerOrderAsync(d).ConfigureAwait(true);
                }
            }
            catch (Exception ex) when (IsUnexpected(ex))
            {
                throw Unexpected(ex, d.SaleId);
            }
        }, subtitle, order.PaidCents, overlay, preferences.PrintReceiptOnCharge, invoiceCustomers: invoiceCustomers, customer: TicketCustomer.From(order));

        var outcome = await overlay.ShowAsync(dialog).ConfigureAwait(true);
        // Sync is only started when something was charged; a cancelled dialog returns null and
        // queues nothing.
        if (outcome is not null)
        {
            KickSync();
        }

        return outcome;
    }

    /// <summary>
    /// Imprime la pre-cuenta de una barra frente al snapshot del catálogo: no es un
    /// ticket fiscal. Nunca lanza: un fallo de impresora o catálogo devuelve
    /// el resultado para que la vista lo avise.
    /// </summary>
    public async Task<PrintResult> PrintPreBillAsync(PreBill bill, CancellationToken ct = default)
    {
        try
        {
            // The snapshot may be null here; unlike the ticket and Z report, the pre-bill printer
            // receives it as it is.
            var snapshot = await catalog.GetLocalAsync(ct).ConfigureAwait(true);
            return await Task.Run(() => preBillPrinter.PrintPreBillAsync(bill, snapshot, ct), ct).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            log.LogWarning(ex, "Fallo al imprimir la pre-cuenta {OrderId}", bill.OrderId);
            return new PrintResult(false, ex.Message);
        }
    }

    /// <summary>Cierre Z frente al catálogo que rija ahora. Nunca lanza.</summary>
    public async Task<PrintResult> PrintZReportAsync(ZReport z, ZReportPrintContext context, CancellationToken ct = default)
    {
        try
        {
            // The Z report is printed against the current catalog snapshot, not the one in force
            // when the sales were made.
            if (await catalog.GetLocalAsync(ct).ConfigureAwait(true) is not { } snapshot)
            {
                return new PrintResult(false, "Falta el catálogo (datos del restaurante) para imprimir.");
            }

            return await Task.Run(() => zPrinter.PrintZReportAsync(z, snapshot, context, ct), ct).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            log.LogWarning(ex, "Fallo al imprimir el cierre Z");
            return new PrintResult(false, ex.Message);
        }
    }

    /// <summary>
    /// Dispara un sync en segundo plano y no espera: las colas de pendientes (la venta y los movimientos
    /// de caja) quedan registradas en SQLite y el reintento lo gestiona el trabajador.
    /// </summary>
    public void KickSync() => _ = Task.Run(async () =>
    {
        try
        {
            // ConfigureAwait(false) is fine here because nothing after the await touches the UI.
            await sync.SyncNowAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Logged only at debug level because the pending queues stay in SQLite and the
            // background worker retries them.
            log.LogDebug(ex, "SyncNow fallo; lo reintentara el trabajador");
        }
    });
}
