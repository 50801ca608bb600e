/*
 * Runs actions on orders that live on the server: it cancels or refunds a whole order, refunds
 * units of a line, issues a full invoice, and prints or previews a ticket copy. Each write action
 * follows the same order of steps. It checks for a connection, authorizes a user (the session user
 * or someone who types a PIN), asks for a reason or a recipient in an overlay dialog, and calls
 * the server with a client request id. After a refund, SettleRefundAsync records any cash paid out
 * in the open cash session and lists the amounts that must be returned outside the till. The only
 * state the methods share is the request-id map, which RequestId fills and which is cleared once
 * the server answers with certainty.
 */
using System.Collections.Concurrent;
using ElbeVio.Pos.App.ViewModels;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Invoicing;
using ElbeVio.Pos.Core.Permissions;
using ElbeVio.Pos.Data.Cash;
using ElbeVio.Pos.Printing;
using ElbeVio.Pos.Sync;
using Microsoft.Extensions.Logging;

namespace ElbeVio.Pos.App.Services;

/// <summary>
/// Anula, devuelve, abona líneas, factura y copia pedidos del servidor. Mueve dinero: autoriza
/// con PIN y asienta la salida de efectivo de una devolución en la caja abierta. La factura la
/// emite el servidor: el TPV manda los datos del destinatario e imprime el ticket. Cada acción
/// pasa <em>ExpectedVersion</em> al servidor.
/// </summary>
public sealed class OrderActionsFlow
{
    private readonly IServerOrderActions _actions;
    private readonly ICashRegister _cash;
    /// <summary>
    /// Used after a refund to start a sync once a cash movement is recorded, and to offer to open
    /// the cash register when no session is open.
    /// </summary>
    private readonly CheckoutService _checkout;
    private readonly IOverlayService _overlay;
    private readonly PosSession _session;
    private readonly ICatalogService _catalog;
    /// <summary>
    /// Passed on to the PIN dialog so that failed PIN attempts go through the lockout.
    /// </summary>
    private readonly PinLockout _lockout;
    private readonly ISyncStatus _sync;
    private readonly IOrderTicketPrinter _ticketPrinter;
    private readonly InvoiceCustomerService _invoiceCustomers;
    private readonly ILogger<OrderActionsFlow> _log;
    /// <summary>
    /// Optional: when it is null, PreviewCopyAsync returns false straight away without showing
    /// anything.
    /// </summary>
    private readonly ITicketPreview? _preview;

    // Un request_id por (acción + pedido + cantidad): un reintento tras un corte en mitad de
    // la operación repite el MISMO id y el servidor responde el resultado ya hecho.
    private readonly Dictionary<string, string> _requestIds = new(StringComparer.Ordinal);

    public OrderActionsFlow(IServerOrderActions actions, ICashRegister cash, CheckoutService checkout,
        IOverlayService overlay, PosSession session, ICatalogService catalog, PinLockout lockout,
        ISyncStatus sync, IOrderTicketPrinter ticketPrinter, InvoiceCustomerService invoiceCustomers,
        ILogger<OrderActionsFlow> log, ITicketPreview? preview = null)
    {
        _actions = actions;
        _cash = cash;
        _checkout = checkout;
        _overlay = overlay;
        _session = session;
        _catalog = catalog;
        _lockout = lockout;
        _sync = sync;
        _ticketPrinter = ticketPrinter;
        _invoiceCustomers = invoiceCustomers;
        _log = log;
        _preview = preview;
    }

    /// <summary>Con conexión: las acciones de los pedidos del servidor salen y vuelven por él.</summary>
    public bool IsOnline => _sync.Current.Connection == ConnectionState.Online;

    /// <summary>
    /// El usuario que autoriza las acciones <paramref name="required"/>: el de la sesión si las
    /// puede hacer; si no, quien teclee su PIN. <c>null</c> si no hay nadie que pueda o se cancela.
    /// </summary>
    public async Task<string?> AuthorizeAsync(IReadOnlyList<TpvAction> required, string title, string what)
    {
        ArgumentNullException.ThrowIfNull(required);
        var user = _session.RequireUser();
        // The session user is returned without a PIN prompt only when they hold every required
        // action; if they lack even one, the code looks for another user.
        if (required.All(user.Can))
        {
            return user.Id;
        }

        // Candidates come from the local catalog snapshot; a missing snapshot or user list gives
        // an empty list. A user is kept only if active, allowed on the till, and holding all
        // required actions.
        IReadOnlyList<CatalogUser> candidates = ((await _catalog.GetLocalAsync().ConfigureAwait(true))?.Users
                                             ?? Array.Empty<CatalogUser>())
            .Where(u => u.IsActive && u.CanUseTpv && required.All(PosUser.From(u).Can)).ToList();
        // The wording follows the highest role any required action needs: if that is Manager, the
        // text asks for a manager only; otherwise it asks for a cashier or a manager.
        var who = required.Select(TpvPermissions.RequiredRoleFor).Max() == TpvRole.Manager
            ? "un encargado"
            : "un cajero o un encargado";
        // With nobody able to authorize, the user gets an alert and no PIN dialog opens, so the
        // caller receives null and stops.
        if (candidates.Count == 0)
        {
            await _overlay.AlertAsync(title,
                what + " Solo " + who + " puede hacerlo y no hay ninguno en este equipo.").ConfigureAwait(true);
            return null;
        }

        var authorizer = await _overlay.ShowAsync(new AuthorizeDialogViewModel(
            "Autorizar", what + " Tiene que autorizarlo " + who + " con su PIN.", candidates, _lockout,
            "Ese PIN no es de " + who + " de este equipo.")).ConfigureAwait(true);
        // The dialog returns null when cancelled, which callers treat the same as being refused.
        return authorizer?.Id;
    }

    /// <summary>
    /// Anula el pedido entero. Una cuenta SIN cobrar se cierra en el servidor (no se cobra, el
    /// stock se repone y cocina/cliente recogen el aviso); un pedido COBRADO emite su abono
    /// (factura rectificativa del servidor) y la salida de efectivo en la caja.
    /// </summary>
    public async Task<CancelOrderResponse?> CancelOrderAsync(ServerOrderRef order, string? expectedVersion)
    {
        ArgumentNullException.ThrowIfNull(order);
        var title = order.IsPaid
            ? "Devolver el pedido " + order.NumberText
            : "Anular " + order.Label + " · " + order.NumberText;
        // Connection is checked before authorization so nobody types a PIN for an action that
        // cannot reach the server.
        if (!await RequireOnlineAsync(title).ConfigureAwait(true))
        {
            return null;
        }

        // A paid order needs both RefundOrder and OpenSession, to match the cash-out that may
        // follow; an unpaid order needs only RefundOrder.
        var required = order.IsPaid
            ? new[] { TpvAction.RefundOrder, TpvAction.OpenSession }
            : new TpvAction[] { TpvAction.RefundOrder };
        var actor = await AuthorizeAsync(required, title, order.IsPaid
            ? "Devolver un pedido cobrado emite un abono en el servidor."
            : "Anular una cuenta sin cobrar la cierra y repone el stock.").ConfigureAwait(true);
        if (actor == null)
        {
            return null;
        }

        var prompt = order.IsPaid
            ? "Se devuelve " + Money.FromCents(order.TotalCents).ToDisplayString() +
              " con una factura rectificativa del servidor y se avisa al cliente. Motivo (queda registrado):"
            : "La cuenta se anula en el servidor (no se cobra) y se avisa a cocina y al cliente. Motivo (queda registrado):";
        // The reason is required and limited to 200 characters, with preset choices that depend on
        // whether the order was paid; cancelling here returns null before any server call.
        var reason = await _overlay.ShowAsync(new TextDialogViewModel(title, prompt,
            order.IsPaid ? "Devolver pedido" : "Anular cuenta", null,
            order.IsPaid
                ? new[] { "Error al cobrar", "Devolución del cliente", "Pedido duplicado", "Producto en mal estado" }
                : new[] { "El cliente se ha ido", "Pedido duplicado", "Error al pedir", "Lo pide el cliente" },
            required: true, maxLength: 200)).ConfigureAwait(true);
        if (reason == null)
        {
            return null;
        }

        // The key holds only the order id, so every retry of cancelling this order repeats the
        // same request id.
        var key = "cancel:" + order.Id;
        try
        {
            var response = await _actions.CancelOrderAsync(order.Id, new CancelOrderRequest
                {
                    TpvUserId = actor,
                    ClientRequestId = RequestId(key),
                    Reason = reason,
                    ExpectedVersion = expectedVersion,
                }).ConfigureAwait(true);
            // Removed after success so that a later, separate action on the same key gets a new id
            // instead of the stored result.
            _requestIds.Remove(key);
            // Only the result "REFUNDED" gets the refund wording; any other result is reported as
            // a cancelled bill.
            var headline = response.Result == "REFUNDED"
                ? "Pedido " + order.NumberText + " devuelto"
                : order.Label + " anulada · " + order.NumberText;
            // For an unpaid cancel the refund may be null; SettleRefundAsync then adds no money
            // notes and shows only a success toast, unless an online payment is flagged.
            await SettleRefundAsync(response.Refund, response.OnlinePaymentToRefund, order.OrderNumber, actor, headline)
                .ConfigureAwait(true);
            return response;
        }
        catch (PosApiException ex)
        {
            // An uncertain failure keeps the id so a retry after a dropped connection sends the
            // same one; a definite rejection drops it so the next attempt is a new request.
            if (!ex.IsUncertain)
            {
                _requestIds.Remove(key);
            }

            await ExplainAsync(order.IsPaid ? "No se ha devuelto" : "No se ha anulado", ex).ConfigureAwait(true);
            return null;
        }
    }

    /// <summary>
    /// Pregunta cuántas unidades de la línea se abonan. Con una sola unidad disponible no
    /// pregunta; sin ninguna, <c>null</c>. Las opciones van de todas las que quedan a una.
    /// </summary>
    public async Task<int?> PickRefundUnitsAsync(string lineName, int lineQuantity, int available)
    {
        // One available unit returns 1 without a dialog; zero or fewer return null.
        if (available <= 1)
        {
            return available == 1 ? 1 : null;
        }

        // Options go from available down to 1. Example: lineQuantity 5, available 3 gives "Todas
        // las que quedan (3)" as primary, with the note "Ya abonadas 2 de 5", then "2 unidades"
        // and "1 unidad". Each value is the count as an invariant-culture string.
        var options = Enumerable.Range(1, available).Reverse().Select(n => new ChoiceOption(n.ToString(
            System.Globalization.CultureInfo.InvariantCulture),
            n == available ? "Todas las que quedan (" + n + ")" : $"{n} {(n == 1 ? "unidad" : "unidades")}",
            n == available && available < lineQuantity
                ? "Ya abonadas " + (lineQuantity - available) + " de " + lineQuantity
                : null,
            n == available ? ChoiceKind.Primary : ChoiceKind.Neutral,
            false));
        var choice = await _overlay.ShowAsync(new ChoiceDialogViewModel(
            "¿Cuántas unidades abonas? · " + lineName,
            "Cada unidad se abona con su parte del descuento; el resto de la línea se puede abonar después.",
            options, "Cancelar")).ConfigureAwait(true);
        // Cancelling, or a value that does not parse as an integer, gives null.
        return choice is null || !int.TryParse(choice, System.Globalization.NumberStyles.Integer,
            System.Globalization.CultureInfo.InvariantCulture, out var units) ? null : units;
    }

    /// <summary>
    /// Abona unidades de una línea del pedido con su rectificativa en el servidor y asienta la
    /// devolución. Solo con conexión.
    /// </summary>
    public async Task<CancelOrderLineResponse?> CancelLineAsync(ServerOrderRef order, string itemId, string lineName,
        int quantity, string? expectedVersion, int? lineQuantity = null)
    {
        ArgumentNullException.ThrowIfNull(order);
        var what = $"{quantity} × {lineName}";
        // Partial only when the line size is known and larger than the quantity. Example: 2 of 5
        // is partial; with lineQuantity omitted it never is.
        var partial = lineQuantity.HasValue && quantity < lineQuantity.Value;
        var title = "Abonar " + what;
        if (!await RequireOnlineAsync(title).ConfigureAwait(true))
        {
            return null;
        }

        // A line refund always needs RefundOrder and OpenSession, whether or not the refund turns
        // out to include cash.
        var actor = await AuthorizeAsync(new[] { TpvAction.RefundOrder, TpvAction.OpenSession },
            title, "Abonar una línea cobrada emite un abono en el servidor.").ConfigureAwait(true);
        if (actor == null)
        {
            return null;
        }

        var reason = await _overlay.ShowAsync(new TextDialogViewModel(title + " · pedido " + order.NumberText,
            !partial
                ? "Se abona con su parte del descuento (rectificativa del servidor). Motivo (queda registrado):"
                : $"Se {(quantity == 1 ? "abona 1 unidad" : $"abonan {quantity} unidades")} de {lineQuantity} con su parte del descuento (rectificativa del servidor). Motivo (queda registrado):",
            "Abonar línea", null,
            new[] { "Producto en mal estado", "Error al cobrar", "El cliente no lo quiere", "Tarda demasiado" },
            required: true, maxLength: 200)).ConfigureAwait(true);
        if (reason == null)
        {
            return null;
        }

        // The quantity is part of the key. Refunding 1 unit and later 2 units of the same line are
        // two separate requests, while retrying the same 2 units repeats the id.
        var key = $"cancel-line:{order.Id}:{itemId}:{quantity}";
        try
        {
            var response = await _actions.CancelOrderLineAsync(order.Id, itemId, new CancelOrderLineRequest
            {
                TpvUserId = actor,
                ClientRequestId = RequestId(key),
                Reason = reason,
                Quantity = quantity,
                ExpectedVersion = expectedVersion,
            }).ConfigureAwait(true);
            _requestIds.Remove(key);
            // The headline names the refund document by its order number from the response.
            await SettleRefundAsync(response.Refund, response.OnlinePaymentToRefund, order.OrderNumber,
                actor, "Abonado " + what + " · abono #" + response.Refund.OrderNumber).ConfigureAwait(true);
            return response;
        }
        catch (PosApiException ex)
        {
            if (!ex.IsUncertain)
            {
                _requestIds.Remove(key);
            }

            await ExplainAsync("No se ha abonado", ex).ConfigureAwait(true);
            return null;
        }
    }

    /// <summary>
    /// Emite en el servidor la factura completa del pedido con los datos del destinatario e
    /// imprime el ticket que devuelve.
    /// </summary>
    public async Task<InvoiceOrderResponse?> InvoiceAsync(ServerOrderRef order, TicketCustomer? preset)
    {
        ArgumentNullException.ThrowIfNull(order);
        // The title with the order total goes to the recipient dialog; the alerts before it use
        // the plain "Factura" title.
        var title = "Factura del pedido " + order.NumberText + " · " + Money.FromCents(order.TotalCents).ToDisplayString();
        if (!await RequireOnlineAsync("Factura").ConfigureAwait(true))
        {
            return null;
        }

        // Issuing an invoice is authorized with the MarkPaid action.
        var actor = await AuthorizeAsync(new[] { TpvAction.MarkPaid }, "Factura",
            "Emitir la factura de un pedido cobrado.").ConfigureAwait(true);
        if (actor == null)
        {
            return null;
        }

        // The preset fills the recipient form. It is offered to the customer options only when it
        // is not empty.
        var dialog = new InvoiceRecipientDialogViewModel(title,
            "La emite el servidor: una factura completa (F3) que sustituye al ticket simplificado del pedido.",
            "Emitir factura", preset?.ToRecipientPreset(),
            _invoiceCustomers.Options(actor, preset is { IsEmpty: false } ? preset : null));
        var recipient = await _overlay.ShowAsync(dialog).ConfigureAwait(true);
        if (recipient is null)
        {
            return null;
        }

        // The dialog is reported once the recipient is confirmed and before the server call, so
        // the report happens even if issuing fails.
        _invoiceCustomers.Report(dialog);

        var input = dialog.Input;
        // The NIF is part of the key. Retrying for the same recipient repeats the id, while
        // changing the NIF starts a new request.
        var key = "invoice:" + order.Id + ":" + recipient.Nif;
        InvoiceOrderResponse response;
        try
        {
            response = await _actions.InvoiceOrderAsync(order.Id, new InvoiceOrderRequest
            {
                TpvUserId = actor,
                ClientRequestId = RequestId(key),
                CustomerId = dialog.SavedCustomer?.CustomerId,
                Recipient = new InvoiceRecipientInput
                {
                    Name = recipient.Name,
                    Nif = recipient.Nif,
                    Address = (input.Address ?? recipient.Address ?? string.Empty).Trim(),
                    PostalCode = Clean(input.PostalCode), City = Clean(input.City), Country = Clean(input.Country),
                },
            }).ConfigureAwait(true);
            _requestIds.Remove(key);
        }
        catch (PosApiException ex)
        {
            if (!ex.IsUncertain)
            {
                _requestIds.Remove(key);
            }

            await ExplainAsync("No se ha emitido la factura", ex).ConfigureAwait(true);
            return null;
        }

        // Printing happens only after the invoice exists; a print failure does not undo it and the
        // response is still returned.
        var print = await PrintAsync(response.Ticket, false).ConfigureAwait(true);
        var number = response.Invoice.Number;
        // Duplicate means the server already had this invoice, so the message says it was already
        // issued instead of newly issued.
        var headline = response.Duplicate ? "La factura " + number + " ya estaba emitida" : "Factura " + number + " emitida";
        _overlay.Toast(print.Ok ? headline + " e impresa" : headline + ". No se pudo imprimir: " + print.Error,
            print.Ok ? ToastKind.Success : ToastKind.Error);
        return response;
    }

    /// <summary>Reimprime la copia del ticket de un pedido del servidor.</summary>
    public async Task<bool> PrintCopyAsync(ServerOrderRef order)
    {
        ArgumentNullException.ThrowIfNull(order);
        if (!await RequireOnlineAsync("Copia").ConfigureAwait(true))
        {
            return false;
        }

        OrderTicketResponse response;
        try
        {
            // Reading a ticket changes nothing on the server, so no request id is used here.
            response = await _actions.GetOrderTicketAsync(order.Id).ConfigureAwait(true);
        }
        catch (PosApiException ex)
        {
            await ExplainAsync("No se pudo leer el pedido", ex).ConfigureAwait(true);
            return false;
        }

        var print = await PrintAsync(response.Ticket, true).ConfigureAwait(true);
        _overlay.Toast(print.Ok ? "Copia del pedido " + order.NumberText + " impresa"
            : "No se pudo imprimir la copia: " + print.Error,
            print.Ok ? ToastKind.Success : ToastKind.Error);
        return print.Ok;
    }

    /// <summary>Vista previa de la copia del ticket de un pedido del servidor; si se acepta, la imprime.</summary>
    public async Task<bool> PreviewCopyAsync(ServerOrderRef order)
    {
        ArgumentNullException.ThrowIfNull(order);
        // Copied to a local before the null check so the lambda below uses the same non-null
        // instance.
        var previewer = _preview;
        if (previewer is null || !await RequireOnlineAsync("Vista previa").ConfigureAwait(true))
        {
            return false;
        }

        OrderTicketResponse response;
        try
        {
            response = await _actions.GetOrderTicketAsync(order.Id).ConfigureAwait(true);
        }
        catch (PosApiException ex)
        {
            await ExplainAsync("No se pudo leer el pedido", ex).ConfigureAwait(true);
            return false;
        }

        TicketPreview preview;
        try
        {
            var snapshot = await _catalog.GetLocalAsync().ConfigureAwait(true);
            // The preview is built on the thread pool. Any exception from it or from loading the
            // catalog becomes a warning toast and false.
            preview = await Task.Run(() => previewer.PreviewOrderTicketAsync(response.Ticket, snapshot, copy: true))
                .ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            _log.LogWarning(ex, "Fallo en la vista previa del pedido {OrderNumber}", order.OrderNumber);
            _overlay.Toast("No se pudo preparar la vista previa: " + ex.Message, ToastKind.Warning);
            return false;
        }

        var accepted = await _overlay.ShowAsync(new TicketPreviewDialogViewModel(
            "Vista previa · pedido " + order.NumberText, preview, "Imprimir copia")).ConfigureAwait(true);
        // Declining the preview prints nothing and returns false.
        if (!accepted)
        {
            return false;
        }

        var print = await PrintAsync(response.Ticket, true).ConfigureAwait(true);
        _overlay.Toast(print.Ok ? "Copia del pedido " + order.NumberText + " impresa"
            : "No se pudo imprimir la copia: " + print.Error,
            print.Ok ? ToastKind.Success : ToastKind.Error);
        return print.Ok;
    }

    /// <summary>
    /// Returns the id already stored for the key, or creates one with PosIds.New and stores it. Two
    /// calls with "cancel:42" give the same id until the key is removed.
    /// </summary>
    private string RequestId(string key)
    {
        if (!_requestIds.TryGetValue(key, out var value))
        {
            value = PosIds.New();
            _requestIds[key] = value;
        }

        return value;
    }

    /// <summary>
    /// When offline, shows an alert that points to this terminal's own tickets and returns false;
    /// every server action checks this first.
    /// </summary>
    private async Task<bool> RequireOnlineAsync(string title)
    {
        if (IsOnline)
        {
            return true;
        }

        await _overlay.AlertAsync(title,
            "Sin conexión con el servidor: los pedidos del servidor solo se anulan, abonan o facturan " +
            "con conexión. Las ventas de este terminal siguen en Tickets › Este terminal.")
            .ConfigureAwait(true);
        return false;
    }

    /// <summary>Explica al usuario por qué el servidor rechazó la acción.</summary>
    public async Task ExplainAsync(string title, PosApiException ex)
    {
        ArgumentNullException.ThrowIfNull(ex);
        // TERMINAL_SALE gets its own message: a sale taken on a till is refunded or invoiced from
        // that till; any other rejection goes through OrderActionMessages.Describe.
        if (ex.RejectionReason == "TERMINAL_SALE")
        {
            await _overlay.AlertAsync("Venta de un TPV",
                    "Este pedido se cobró en un TPV: se abona o se factura desde Tickets › «Este terminal» " +
                    "del TPV que lo cobró, con su propio abono o factura (cada documento en su cadena).")
                .ConfigureAwait(true);
            return;
        }

        await _overlay.AlertAsync(title, OrderActionMessages.Describe(ex)).ConfigureAwait(true);
    }

    /// <summary>
    /// Asienta las dos mitades del abono: la salida de efectivo en la caja (no atómica con el
    /// abono; un fallo se avisa sin deshacer) y avisa de lo que queda fuera del TPV (datáfono,
    /// otros medios, pago online).
    /// </summary>
    private async Task SettleRefundAsync(RefundSummary? refund, bool onlineToRefund, int originalNumber,
        string actorId, string headline)
    {
        // Collects one note for each way money must go back; the cash note is recorded in the
        // register, while the others only tell the cashier what to do.
        var notes = new List<string>();
        // Only a positive cash amount touches the register. Example: CashCents 500 records a
        // 500-cent outflow and adds one note.
        if (refund is { CashCents: > 0 } cash)
        {
            var amount = Money.FromCents(cash.CashCents).ToDisplayString();
            var registered = await RegisterCashOutAsync(cash, originalNumber, actorId).ConfigureAwait(true);
            // The note depends on whether the movement was recorded; if it was not, the cashier is
            // told to hand over the cash and record the outflow by hand.
            notes.Add(registered
                ? $"Entrega {amount} en efectivo al cliente: queda registrado como salida de caja («Devolución pedido #{originalNumber}»)."
                : "Entrega " + amount + " en efectivo al cliente y registra la salida en Caja: no había caja abierta.");
        }

        if (refund is { CardCents: > 0 } card)
        {
            notes.Add("Devuelve " + Money.FromCents(card.CardCents).ToDisplayString() + " con el datáfono.");
        }

        if (refund is { OtherCents: > 0 } other)
        {
            notes.Add("Devuelve " + Money.FromCents(other.OtherCents).ToDisplayString() + " por el mismo medio con que se pagó.");
        }

        if (onlineToRefund)
        {
            // The online amount is shown in brackets only when it is positive; otherwise the note
            // appears without an amount.
            var onlineAmount = refund is { OnlineCents: > 0 } online
                ? " (" + Money.FromCents(online.OnlineCents).ToDisplayString() + ")"
                : string.Empty;
            notes.Add($"El pago online{onlineAmount} se devuelve desde el panel (Pagos › Reembolsar): el TPV no mueve ese dinero.");
        }

        // With no notes there is nothing to do by hand, so a toast is enough; otherwise an alert
        // lists the notes one per line.
        if (notes.Count == 0)
        {
            _overlay.Toast(headline, ToastKind.Success);
            return;
        }

        await _overlay.AlertAsync(headline, string.Join(Environment.NewLine, notes)).ConfigureAwait(true);
    }

    /// <summary>
    /// La salida de efectivo del abono: si NO hay sesión de caja abierta se ofrece abrirla y, si se
    /// abre, reintenta una sola vez. Lo que no se puede completar se avisa en vez de fallar: el
    /// abono ya es firme y no se deshace.
    /// </summary>
    private async Task<bool> RegisterCashOutAsync(RefundSummary refund, int originalNumber, string actorId)
    {
        var reason = $"Devolución pedido #{originalNumber}";
        // Counts the times the register was opened for this refund; the when-filter below lets the
        // offer to open it happen only on the first failure.
        var attempt = 0;
        while (true)
        {
            try
            {
                // The movement is keyed by the refund order id and recorded as cash out with the
                // reason that names the original order number.
                await _cash.AddMovementOnceAsync("server-refund:" + refund.OrderId, actorId,
                    CashMovementDirection.Out, refund.CashCents, reason).ConfigureAwait(true);
                // A sync starts only after the movement is recorded.
                _checkout.KickSync();
                return true;
            }
            catch (NoOpenCashSessionException) when (attempt == 0)
            {
                // If the user declines to open the register, the function returns false and the
                // caller tells them to record the cash by hand.
                if (!await _checkout.AskToOpenCashAsync("Para registrar la devolución en efectivo (" +
                        Money.FromCents(refund.CashCents).ToDisplayString() +
                        ") hay que abrir la caja.").ConfigureAwait(true))
                {
                    return false;
                }

                // After the register is opened, the loop tries the movement once more.
                attempt++;
            }
            catch (PosException ex)
            {
                // Other errors are logged and return false instead of throwing, since the refund
                // already exists on the server.
                _log.LogWarning(ex, "No se pudo registrar la salida de caja del abono {RefundOrderId}", refund.OrderId);
                return false;
            }
        }
    }

    /// <summary>
    /// Any exception from loading the catalog or from printing becomes a failed PrintResult holding
    /// its message, so callers show an error toast instead of throwing.
    /// </summary>
    private async Task<PrintResult> PrintAsync(OrderTicket ticket, bool copy)
    {
        try
        {
            var snapshot = await _catalog.GetLocalAsync().ConfigureAwait(true);
            return await Task.Run(() => _ticketPrinter.PrintOrderTicketAsync(ticket, snapshot, copy)).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            _log.LogWarning(ex, "Fallo al imprimir el pedido {OrderNumber}", ticket.Order.OrderNumber);
            return new PrintResult(false, ex.Message);
        }
    }

    /// <summary>
    /// Blank or whitespace input becomes null; anything else is trimmed.
    /// </summary>
    private static string? Clean(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
