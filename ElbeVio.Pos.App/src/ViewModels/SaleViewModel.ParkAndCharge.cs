using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ElbeVio.Pos.App.Navigation;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Sales;
using ElbeVio.Pos.Data.Sales;
using ElbeVio.Pos.Data.Storage;
using ElbeVio.Pos.Sync;
using Microsoft.Extensions.Logging;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>
/// Terminal de cobro: añadir/quitar líneas, modificadores, total en vivo, aparcar y el cobro.
/// El cobro es local primero: el ticket se emite en el PC.
/// </summary>
public sealed partial class SaleViewModel : ViewModelBase, INavigationAware, ISectionPage
{
    /// <summary>
    /// Botón «Cliente»: ficha existente del directorio o nombre/teléfono escritos. La dirección de entrega
    /// solo se pide con el reparto a domicilio.
    /// </summary>
    public async Task<bool> OpenCustomerDialogAsync(SaleOrderType? preselect)
    {
        // El destino manda: una mesa no se convierte en mostrador/reparto desde aquí.
        bool canChangeType = Table is null;
        // When the ticket belongs to a table the order type is fixed and the preselection falls
        // back to counter; only the customer is taken from the dialog result.
        var dialog = new CustomerDialogViewModel(_customers, IsOnline, _clock, Customer, preselect ?? (canChangeType ? OrderType : SaleOrderType.Counter), Delivery, canChangeType,
            "Cliente", canChangeType ? null : DestinationTitle + ": el cliente va con la cuenta y el ticket.");
        var outcome = await _overlay.ShowAsync<CustomerDialogResult>(dialog);
        if (outcome is null)
        {
            return false; // cancelado
        }

        Customer = outcome.Customer;
        if (canChangeType)
        {
            OrderType = outcome.OrderType;
            // Delivery details are kept only when the chosen type is delivery, so switching to
            // counter or takeaway drops any address entered earlier.
            Delivery = outcome.OrderType == SaleOrderType.Delivery ? outcome.Delivery : null;
        }
        Recalculate();
        return true;
    }

    /// <summary>Sin reparto no hay nada que pedir; a domicilio, completa los datos antes de seguir.</summary>
    private async Task<bool> EnsureDeliveryDataAsync()
    {
        if (!IsDelivery || DeliveryDetails.Validate(Customer?.Name, Customer?.Phone, Delivery).Count == 0)
        {
            return true;
        }

        _overlay.Toast("A domicilio: faltan los datos de entrega del cliente.", ToastKind.Warning);
        // The check is repeated after the dialog because the user may confirm it without
        // completing the data, or may switch away from delivery, in which case nothing is
        // required.
        return await OpenCustomerDialogAsync(SaleOrderType.Delivery) && (!IsDelivery || DeliveryDetails.Validate(Customer?.Name, Customer?.Phone, Delivery).Count == 0);
    }

    [RelayCommand]
    private async Task DiscountAsync()
    {
        // Sobre la cuenta entera (mesa con pedido enviado).
        if (Account is { } curAccount)
        {
            await DiscountAccountAsync(curAccount);
            return;
        }

        // Sobre una mesa, el descuento se guarda en su cuenta: hay que mandar lo nuevo a cocina primero.
        if (Table is not null)
        {
            await _overlay.AlertAsync("Descuento", "El descuento de una mesa se guarda en su cuenta: manda primero lo nuevo a cocina (se abre la cuenta) y aplica el descuento desde «···».");
            return;
        }

        if (!CanApplyDiscount)
        {
            await _overlay.AlertAsync("Descuento", "No tienes permiso para aplicar descuentos. " + UserText.MissingPermission(Core.Permissions.TpvAction.ApplyDiscount));
            return;
        }

        var linesTotal = LinesTotalCents();
        // Nothing to discount on an empty or zero-priced ticket; the dialog needs a positive base.
        if (linesTotal <= 0)
        {
            return;
        }

        var choice = await _overlay.ShowAsync<DiscountChoice>(new DiscountDialogViewModel(linesTotal, HasDiscount));
        if (choice is null)
        {
            return;
        }

        // Un único descuento: aplicar el otro tipo sustituye al que hubiera.
        if (choice.Remove)
        {
            _discountPercent = null;
            _discountFixedCents = 0;
        }
        else if (choice.Percent is { } percent)
        {
            _discountPercent = percent;
            _discountFixedCents = 0;
        }
        else if (choice.AmountCents is { } amount)
        {
            _discountPercent = null;
            _discountFixedCents = amount;
        }

        Recalculate();
    }

    [RelayCommand]
    private async Task ClearCartAsync()
    {
        if (Lines.Count == 0)
        {
            return;
        }

        var ok = await _overlay.ConfirmAsync("Vaciar ticket", "Se quitan todas las líneas del ticket actual.", confirmText: "Vaciar", danger: true, cancelText: "Cancelar");
        if (ok)
        {
            ResetCart();
        }
    }

    /// <summary>
    /// Menú del ticket: tipo de servicio, cliente, descuento, reimpresión y vaciar. Una cuenta
    /// abierta trae encima lo que aplica a toda la cuenta.
    /// </summary>
    [RelayCommand]
    private async Task TicketOptionsAsync()
    {
        var options = new List<ChoiceOption>();
        if (Account is { } account)
        {
            options.AddRange(AccountOptions(account));
        }

        options.Add(new ChoiceOption("counter", "Mostrador", Table is null ? "Se sirve en la barra." : "Suelta la mesa: el ticket pasa a mostrador.", ChoiceKind.Neutral, IsCounter && Table is null));
        options.Add(new ChoiceOption("takeaway", "Para llevar", "Se marca en el ticket y en cocina.", ChoiceKind.Neutral, IsTakeaway && Table is null));
        if (Account is null)
        {
            options.Add(new ChoiceOption("delivery", "A domicilio", "Nombre, teléfono y dirección de entrega.", ChoiceKind.Neutral, IsDelivery));
            options.Add(new ChoiceOption("customer", HasCustomer ? "Cliente: " + CustomerName : "Añadir cliente", "Buscar la ficha o escribir nombre y teléfono.", ChoiceKind.Neutral, false));
        }

        if (CanApplyDiscount && HasLines)
        {
            options.Add(new ChoiceOption("discount", HasDiscount ? "Cambiar descuento" : "Descuento", "Porcentaje o importe sobre el ticket.", ChoiceKind.Neutral, false));
        }

        if (_lastSaleId is not null)
        {
            options.Add(new ChoiceOption("reprint", "Reimprimir " + LastInvoiceNumber, "Copia del último ticket emitido.", ChoiceKind.Neutral, false));
        }

        if (HasLines)
        {
            options.Add(new ChoiceOption("clear", "Vaciar ticket", null, ChoiceKind.Danger, false));
        }

        var pick = await _overlay.ShowAsync<string>(new ChoiceDialogViewModel("Opciones del ticket", null, options, "Cancelar"));
        // Account-level options are tried first; if one of them handles the pick, the ticket
        // options below are not run.
        if (pick is not null && await RunAccountOptionAsync(pick))
        {
            return;
        }

        switch (pick)
        {
            // Las tres entregas: este mismo menú, como el resto de órdenes del ticket.
            case "counter": SetCounter(); break;
            case "takeaway": SetTakeaway(); break;
            case "delivery": await SetDeliveryAsync(); break;
            case "customer": await EditCustomerAsync(); break;
            case "discount": await DiscountAsync(); break;
            case "reprint": await ReprintLastAsync(); break;
            case "clear": await ClearCartAsync(); break;
        }
    }

    [RelayCommand(CanExecute = nameof(HasLines))]
    private async Task ParkAsync()
    {
        if (Lines.Count == 0)
        {
            return;
        }

        // Nombre opcional: vacío aparca igual que hasta ahora.
        var label = await _overlay.ShowAsync<string>(new TextDialogViewModel(
            "Aparcar ticket",
            "Nombre o nota para encontrarlo (opcional). Se guarda en este TPV y caduca al cerrar la caja.",
            "Aparcar",
            Customer?.Name,
            suggestions: ["Barra", "Terraza", "Para llevar", "Espera"],
            required: false,
            maxLength: 60));
        if (label is null)
        {
            return; // cancelado
        }

        if (await ParkCurrentAsync(label))
        {
            _overlay.Toast(string.IsNullOrWhiteSpace(label) ? "Ticket aparcado" : "Ticket aparcado · " + label.Trim(), ToastKind.Success);
        }
    }

    /// <summary>Guarda el ticket actual en «Aparcados» y deja limpia la pantalla; falso si no llegó a guardarse.</summary>
    public async Task<bool> ParkCurrentAsync(string? label)
    {
        try
        {
            // En una mesa el ticket se guarda para esa mesa.
            await _parked.ParkAsync(_session.RequireUser().Id, label, ToParkedPayload(), NewLinesTotalCents(), tableId: Table?.Id, tableName: Table?.Name);
        }
        catch (Exception ex)
        {
            // Domain errors carry a message meant for the user and are shown as is; anything else
            // is logged and shown with its detail, and the ticket stays on screen because
            // ResetCart is skipped.
            if (ex is not PosException)
            {
                _log.LogError(ex, "No se pudo aparcar el ticket");
            }

            await _overlay.AlertAsync("No se pudo aparcar", ex is PosException ? ex.Message : "El ticket sigue en pantalla. (Detalle: " + ex.Message + ")");
            return false;
        }

        ResetCart();
        return true;
    }

    [RelayCommand]
    private async Task ShowParkedAsync()
    {
        try
        {
            var nameById = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var user in _catalog?.Users ?? [])
            {
                // TryAdd keeps the first name when a user id repeats, instead of throwing.
                nameById.TryAdd(user.Id, user.Name);
            }

            var picked = await _overlay.ShowAsync<ParkedTicket>(new ParkedTicketsDialogViewModel(_parked, _session, _overlay, nameById, _clock));
            if (picked is not null)
            {
                await RecoverParkedAsync(picked);
            }
        }
        catch (Exception ex)
        {
            _log.LogError(ex, "Fallo al abrir o recuperar un ticket aparcado");
            await _overlay.AlertAsync("No se pudo recuperar el ticket", RecoverFailedText(ex));
        }
    }

    /// <summary>Mensaje que se enseña cuando falla recuperar un ticket aparcado (pública para el contrato de textos).</summary>
    public static string RecoverFailedText(Exception ex)
    {
        ArgumentNullException.ThrowIfNull(ex);
        return "El ticket sigue en Aparcados y no se ha perdido nada. Vuelve a intentarlo; si se repite, avisa a soporte. (Detalle: " + ex.Message + ")";
    }

    /// <summary>
    /// Añadir lo aparcado a un ticket a medio hacer: las líneas del mismo producto, precio y modificadores se
    /// juntan (las que llevan nota, siempre por separado); lo que falte se añade al final.
    /// </summary>
    private void ApplyParked(ParkedTicketPayload payload, bool merge, bool forTable)
    {
        // Cada línea con sus modificadores ya como borrador de venta.
        var parsed = payload.Lines
            .Select(p => (p, modifiers: (IReadOnlyList<SaleModifierDraft>)p.Modifiers.Select(m => new SaleModifierDraft(m.ModifierId, m.Name, m.PriceCents)).ToList()))
            .ToList();

        if (!merge)
        {
            ResetCart();
            // «Mesa» sin mesa vuelve a mostrador.
            OrderType = payload.OrderType == SaleOrderType.Table && !forTable ? SaleOrderType.Counter : payload.OrderType;
            _discountPercent = payload.DiscountPercent;
            _discountFixedCents = payload.DiscountFixedCents;
            Customer = payload.ToCustomer();
            Delivery = payload.Delivery;
            _startedAt = payload.StartedAt; // sigue el cronómetro de cocina del ticket aparcado
        }
        else
        {
            // When merging, the parked discount is taken only if the current ticket has none, so
            // an existing discount is never overwritten.
            if (!HasDiscount && (payload.DiscountPercent is not null || payload.DiscountFixedCents > 0))
            {
                _discountPercent = payload.DiscountPercent;
                _discountFixedCents = payload.DiscountFixedCents;
            }

            Customer ??= payload.ToCustomer();
            Delivery ??= payload.Delivery;
        }

        DismissBanner();

        CartLineViewModel? last = null;
        foreach (var (p, modifiers) in parsed)
        {
            // La similar se detecta por producto, precio y modificadores: así un aparcado con
            // modificadores y otro sin ellos no se unen aunque el producto sea el mismo.
            var similar = string.IsNullOrWhiteSpace(p.Notes)
                ? Lines.FirstOrDefault(l => l.IsSameAs(p.ProductId, p.UnitPriceCents, modifiers))
                : null;
            if (similar is not null)
            {
                similar.AddQuantity(p.Quantity);
                last = similar;
                continue;
            }

            last = new CartLineViewModel(p.ProductId, p.Name, p.UnitPriceCents, p.TaxRate, modifiers, p.Quantity,
                _ => Recalculate(), RemoveLine, SelectLine, p.KdsRouting ?? RoutingOf(p.ProductId))
            { Notes = p.Notes, Course = p.Course, HasOptionGroups = HasOptionGroups(p.ProductId) };
            Lines.Add(last);
        }

        // Keeps the current start time when merging; only a ticket with no start time gets the
        // current time.
        _startedAt ??= _clock.GetLocalNow();
        SelectLine(last);
        Recalculate();
    }

    /// <summary>
    /// Lo que va a «Aparcados»: tipo de venta, descuento, cliente, comensales de la mesa, líneas con cantidades
    /// y modificadores. El cliente viaja completo: ficha del directorio, contacto y datos fiscales.
    /// </summary>
    public ParkedTicketPayload ToParkedPayload()
    {
        return new ParkedTicketPayload
        {
            OrderType = OrderType,
            DiscountPercent = _discountPercent,
            DiscountFixedCents = _discountFixedCents,
            CustomerName = Customer?.Name,
            CustomerId = Customer?.CustomerId,
            CustomerPhone = Customer?.Phone,
            CustomerEmail = Customer?.Email,
            FiscalName = Customer?.FiscalName,
            FiscalNif = Customer?.FiscalNif,
            FiscalAddress = Customer?.FiscalAddress,
            Delivery = IsDelivery ? Delivery : null,
            StartedAt = _startedAt,
            Guests = Table is not null ? Account?.Guests ?? Guests : null,
            Lines = Lines.Select(l => l.ToParked()).ToList(),
        };
    }

    /// <summary>Deja la pantalla limpia (sin mesa, líneas, descuento, cliente ni línea seleccionada) y vuelve a las categorías.</summary>
    public void ResetCart()
    {
        ClearTableContext();
        Lines.Clear();
        _discountPercent = null;
        _discountFixedCents = 0;
        _startedAt = null;
        Customer = null;
        Delivery = null;
        OrderType = SaleOrderType.Counter;
        SelectLine(null);
        Recalculate();
        GoToCategories();
    }

    /// <summary>
    /// Gross sum of lines with modifiers, before any discount; it is the base for percent
    /// discounts.
    /// </summary>
    private long LinesTotalCents() => Lines.Sum(l => l.UnitWithModifiersCents * l.Quantity);

    /// <summary>Total con IVA de las líneas del ticket en pantalla.</summary>
    private long NewLinesTotalCents()
    {
        // Uses "-" as the user id when nobody is signed in, so the total can still be computed;
        // only the amount is used.
        return SaleCalculator.Calculate(BuildDraft(_session.CurrentUser?.Id ?? "-")).TotalCents;
    }

    private long DiscountCents(long linesTotal)
    {
        // Percent discount rounds half away from zero on cents: 1 234 cents at 15 % is 185.1,
        // giving 185; 1 230 at 5 % is 61.5, giving 62. The result is clamped to 0..linesTotal, so
        // a fixed amount larger than the ticket discounts it to zero, never below.
        var amount = _discountPercent is { } percent
            ? (long)Math.Round(linesTotal * percent / 100.0, MidpointRounding.AwayFromZero)
            : _discountFixedCents;
        return Math.Clamp(amount, 0, Math.Max(0, linesTotal));
    }

    /// <summary>
    /// Borrador de la venta con lo que hay en pantalla: lo usan el total en vivo, el aparcado y el cobro.
    /// </summary>
    public SaleDraft BuildDraft(string tpvUserId)
    {
        var linesTotal = LinesTotalCents();
        return new SaleDraft
        {
            TpvUserId = tpvUserId,
            // Una mesa siempre es para comer en el local; sin mesa manda el tipo de servicio.
            OrderType = Table is null ? OrderType : SaleOrderType.Table,
            TableId = Table?.Id,
            Lines = Lines.Select(l => l.ToDraft()).ToList(),
            DiscountCents = DiscountCents(linesTotal),
            // A cocina solo si lo pide el reparto de algún producto.
            SendToKitchen = ProductRules.NeedsKitchen(Lines.Select(l => l.KdsRouting)),
            Customer = BuildSaleCustomer(),
        };
    }

    /// <summary>Cliente del ticket: el que va con la venta + la entrega a domicilio.</summary>
    private SaleCustomer? BuildSaleCustomer()
    {
        var delivery = IsDelivery ? Delivery : null;
        // No customer object is attached when there is neither customer data nor a delivery.
        if ((Customer is null || Customer.IsEmpty) && delivery is null)
        {
            return null;
        }

        var address = delivery?.OneLine();
        return new SaleCustomer
        {
            CustomerId = Customer?.CustomerId,
            Name = Limit(Customer?.Name, 120),
            Phone = Limit(Customer?.Phone, 40),
            Address = string.IsNullOrWhiteSpace(address) ? null : address,
            DeliveryNotes = Limit(delivery?.Notes, 500),
        };
    }

    private static string? Limit(string? value, int max)
    {
        var trimmed = value?.Trim();
        // Trims, turns blank into null, and cuts to max characters: a 130-character name keeps its
        // first 120.
        return string.IsNullOrEmpty(trimmed) ? null : trimmed.Length <= max ? trimmed : trimmed[..max];
    }

    /// <summary>
    /// Recalcula totales y textos del ticket, avisa a la vista y guarda el respaldo del pendiente.
    /// </summary>
    private void Recalculate()
    {
        var draft = BuildDraft(_session.CurrentUser?.Id ?? "-");
        var totals = SaleCalculator.Calculate(draft);
        // El total suma lo pendiente de la cuenta y lo nuevo.
        var openBalance = Account is { } acc ? Math.Max(0L, acc.TotalCents - acc.PaidCents) : 0L;
        TotalCents = totals.TotalCents + openBalance;
        TotalText = Money.FromCents(TotalCents).ToDisplayString();
        SubtotalText = Money.FromCents(totals.LinesTotalCents).ToDisplayString();
        // Descuento de la cuenta y del ticket nuevo juntos.
        var accountDiscount = Account?.DiscountCents ?? 0L;
        HasDiscount = totals.DiscountCents > 0 || accountDiscount > 0;
        DiscountText = "−" + Money.FromCents(totals.DiscountCents + accountDiscount).ToDisplayString();
        DiscountLabel = Account is { DiscountCents: > 0 } curAccount ? AccountText.DiscountLabel(curAccount) : _discountPercent is { } pct ? $"Descuento {pct} %" : "Descuento";
        // With an account discount the subtotal shown becomes the account subtotal plus the new
        // lines, replacing the one set just above.
        if (Account is { DiscountCents: > 0 } withDiscount)
        {
            // Con descuento en la cuenta: subtotal de la cuenta + lo nuevo.
            SubtotalText = Money.FromCents(withDiscount.SubtotalCents + totals.LinesTotalCents).ToDisplayString();
        }

        TaxText = "IVA incluido " + Money.FromCents(totals.TaxCents).ToDisplayString();
        var itemCount = Lines.Sum(l => l.Quantity);
        ItemsText = DisplayText.Count(itemCount, "artículo", "artículos");
        TotalsCaption = Account is { } ? itemCount == 0
            ? $"Cuenta #{Account.OrderNumber} · IVA incluido"
            : "Cuenta " + Money.FromCents(openBalance).ToDisplayString() + " + nuevo " + Money.FromCents(totals.TotalCents).ToDisplayString()
            : ItemsText + " · IVA incl. " + Money.FromCents(totals.TaxCents).ToDisplayString();
        KitchenUnits = Lines.Where(l => l.IsKitchen).Sum(l => l.Quantity);
        // The bare label only shows on a truly empty screen; a zero total with lines, or with an
        // open account, still shows the amount.
        ChargeText = TotalCents == 0 && Lines.Count == 0 && Account is null ? "Cobrar" : "Cobrar " + TotalText;
        Rounds = BuildRounds();
        OnPropertyChanged(nameof(HasLines));
        OnPropertyChanged(nameof(IsEmpty));
        OnPropertyChanged(nameof(TicketSubtitle));
        OnPropertyChanged(nameof(KitchenText));
        OnPropertyChanged(nameof(DestinationTitle));
        OnPropertyChanged(nameof(IsDelivery));
        OnPropertyChanged(nameof(HasCustomer));
        OnPropertyChanged(nameof(CustomerName));
        OnPropertyChanged(nameof(HasCustomerCard));
        OnPropertyChanged(nameof(CustomerCardTitle));
        OnPropertyChanged(nameof(CustomerCardDetail));
        OnPropertyChanged(nameof(CustomerCardWarning));
        ChargeCommand.NotifyCanExecuteChanged();
        ParkCommand.NotifyCanExecuteChanged();
        SendToKitchenCommand.NotifyCanExecuteChanged();
        // Every recalculation rewrites the backup; with no lines or no signed-in user BuildBackup
        // yields null, which is what gets saved.
        SaveBackup();
    }

    /// <summary>Respaldo del pendiente cada cambio: un reinicio del POS no pierde el ticket.</summary>
    private void SaveBackup()
    {
        _backup.Save(BuildBackup());
    }

    /// <summary>El pendiente tal y como debe quedar guardado ahora mismo (lo usan cada cambio y el cobro).</summary>
    private CartBackup? BuildBackup(string? chargingSaleId = null)
    {
        if (Lines.Count == 0 || _session.CurrentUser is not { } user)
        {
            return null;
        }

        var payload = ToParkedPayload();
        return new CartBackup(
            user.Id,
            payload.Lines.Sum(l => l.Quantity),
            NewLinesTotalCents(),
            ParkedTickets.Serialize(payload))
        { TableId = Table?.Id, TableName = Table?.Name, ChargingSaleId = chargingSaleId };
    }

    private bool CanCharge() => Lines.Count > 0 || Account is not null;

    /// <summary>
    /// Cobrar el ticket. Imprimir el ticket al cobrar va preseleccionado en Ajustes.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanCharge))]
    private async Task ChargeAsync()
    {
        // A domicilio: completa los datos de entrega antes de seguir.
        if (Account is null && !await EnsureDeliveryDataAsync())
        {
            return;
        }

        // Una cuenta abierta se cobra por su propio flujo.
        if (Account is { } account)
        {
            await ChargeAccountAsync();
            return;
        }

        var user = _session.RequireUser();
        // A fresh sale id is minted per charge attempt, so cancelling and charging again produces
        // a different id.
        var draft = BuildDraft(user.Id) with { SaleId = PosIds.New() };
        // Respaldo ANTES de abrir el diálogo: una caída entre aquí y el cobro no pierde el pendiente.
        await _backup.Save(BuildBackup(draft.SaleId));
        var customerLine = HasCustomer ? "Cliente: " + Customer?.Summary + " · " + user.Name : user.Name;
        var payment = new PaymentViewModel(DestinationTitle, draft, d => _checkout.IssueLocalAsync(d), customerLine, overlay: _overlay,
            printByDefault: _checkout.Preferences.PrintReceiptOnCharge,
            recipientPreset: Customer?.ToRecipientInput(), invoiceCustomers: _invoiceCustomers,
            customer: Customer);
        var outcome = await _overlay.ShowAsync<PaymentOutcome>(payment);
        if (outcome is null)
        {
            // Cancelado: el ticket sigue en pantalla.
            return;
        }

        // Cobro aceptado: se limpia la pantalla y se sigue con lo emitido.
        ResetCart();
        await AfterIssuedAsync(outcome.Issued, outcome.ChangeCents, outcome.PrintReceipt);
    }
}
