using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Sales;
using ElbeVio.Pos.Data.Storage;
using ElbeVio.Pos.Printing;
using ElbeVio.Pos.Sync;
using CommunityToolkit.Mvvm.Input;
using System.Globalization;

namespace ElbeVio.Pos.App.ViewModels;

public sealed partial class SaleViewModel
{
    [RelayCommand]
    private async Task ChooseTableAsync()
    {
        TableFloor floor = await _tables.GetFloorAsync();
        if (floor.IsEmpty)
        {
            await _overlay.AlertAsync("Mesas", "Este restaurante no tiene mesas en el panel. Créalas en Panel › Mesas y sincroniza la carta.");
            return;
        }

        // The refresh runs only when online. Offline, the picker shows the last cached copy.
        if (IsOnline)
        {
            await _tables.RefreshAsync();
        }

        IReadOnlyList<ParkedTicket> parked = await _parked.ListForTablesAsync();
        TablePick? pick = await _overlay.ShowAsync<TablePick>(new TablePickerDialogViewModel(
            Table is null ? "Elegir mesa" : "Mesa del ticket · " + AccountText.TableTitle(Table.Name),
            IsOnline
                ? "Si la mesa tiene cuenta, se carga y lo nuevo irá como ronda."
                : "Sin conexión: se ve la última copia; lo nuevo se aparcará en la mesa.",
            floor,
            _tables.Current,
            parked,
            _clock.GetUtcNow(),
            Table?.Id,
            Account?.Guests ?? Guests,
            true,
            null));

        if (pick is not null)
        {
            await AssignTableAsync(pick.Table, pick.Guests);
        }
    }

    /// <summary>
    /// Llega de «Desde la sala» o de lo que vino sin mesa. Si el ticket en curso
    /// tiene cuenta cargada de otra mesa, se pregunta si moverla o ir a la otra mesa.
    /// </summary>
    public async Task AssignTableAsync(TableSpot table, int? guests)
    {
        ArgumentNullException.ThrowIfNull(table);

        // Same table: only the number of diners can change. The server is updated only when online
        // and the count really differs. Offline, the new count is kept locally in Guests.
        if (Table?.Id == table.Id)
        {
            if (guests is int g && Account is { } current && current.Guests != g && IsOnline)
            {
                await UpdateGuestsAsync(current, g);
            }
            Guests = guests;
            return;
        }

        if (Account is { } loaded)
        {
            string? accion = await _overlay.ShowAsync<string>(new ChoiceDialogViewModel(
                "Cambiar de mesa",
                "El ticket tiene cargada la cuenta de la " + AccountText.TableTitle(Table?.Name).ToLowerInvariant() + ". ¿Qué quieres hacer?",
                [
                    new ChoiceOption("move", "Mover la cuenta a la " + AccountText.TableTitle(table.Name).ToLowerInvariant(), "Si la mesa de destino tiene cuenta, se juntan.", ChoiceKind.Primary),
                    new ChoiceOption("switch", "Ir a la " + AccountText.TableTitle(table.Name).ToLowerInvariant(), Lines.Count > 0 ? "La cuenta se queda en su mesa; lo nuevo del ticket va a la otra." : "La cuenta se queda en su mesa.", ChoiceKind.Secondary),
                ],
                "Cancelar"));

            // Cancel, or closing the dialog, returns null, and that leaves everything as it was.
            if (accion is not ("move" or "switch"))
            {
                return;
            }

            if (accion == "move")
            {
                await MoveLoadedAccountAsync(loaded, table);
                return;
            }
        }

        // "switch", or no loaded account: the account stays on its table. Any unsent lines follow
        // the new table.
        await LoadTableCoreAsync(table, account: null, guests);
        // As on the same table: diners picked for a table whose account counts others go to it.
        if (guests is int n && Account is { } opened && opened.Guests != n && IsOnline)
        {
            await UpdateGuestsAsync(opened, n);
        }
    }

    /// <summary>
    /// La mesa trae su cuenta (viene de «Desde la sala»). Si en el ticket había
    /// algo, se pregunta qué hacer antes de perderlo. Devuelve si se cargó.
    /// </summary>
    public async Task<bool> LoadTableAsync(TableSpot table, OpenOrder? account)
    {
        ArgumentNullException.ThrowIfNull(table);

        if (Table?.Id == table.Id)
        {
            return true;
        }

        // Ask only when there is something to lose: unsent lines or a loaded account.
        if (Lines.Count > 0 || Account is not null)
        {
            // Los Choice llevan la clave para distinguir las pulsaciones.
            string? accion = await _overlay.ShowAsync<string>(new ChoiceDialogViewModel(
                "Hay un ticket en curso",
                $"Tienes {ItemsText} en pantalla ({DestinationTitle}). ¿Qué hacemos al abrir la {AccountText.TableTitle(table.Name).ToLowerInvariant()}?",
                [
                    new ChoiceOption("carry", "Llevar lo nuevo a esta mesa", "Las líneas sin enviar pasan a la mesa.", ChoiceKind.Primary),
                    new ChoiceOption("park", "Aparcar el ticket actual", "Queda en Aparcados de este TPV.", ChoiceKind.Secondary),
                ],
                "Cancelar"));

            if (accion is not ("carry" or "park"))
            {
                return false;
            }

            if (accion == "park")
            {
                // If parking fails, nothing is loaded, so the current ticket is not lost.
                if (!await ParkCurrentAsync(Table is null ? CustomerName : AccountText.TableTitle(Table.Name)))
                {
                    return false;
                }
            }
            // "carry": se queda tal cual, las líneas van a la mesa.
        }

        await LoadTableCoreAsync(table, account, guests: null);
        return true;
    }

    /// <summary>Restaura la mesa de una cuenta aparcada y la recarga en el servidor si hay red.</summary>
    private async Task RestoreTableAsync(string? tableId, string? tableName, int? guests)
    {
        // A table missing from the floor, for example one deleted since the ticket was parked,
        // gets a placeholder spot. This lets the ticket still load with its id and name.
        TableSpot table = (await _tables.GetFloorAsync()).Find(tableId)
            ?? new TableSpot(tableId, tableName ?? "?", null, 0, 0, 80, 80, false);

        await LoadTableCoreAsync(table, account: null, guests);
    }

    private async Task LoadTableCoreAsync(TableSpot table, OpenOrder? account, int? guests)
    {
        // Without an explicit account, the table's account comes from the last cached floor. That
        // can be stale or missing.
        account ??= _tables.Current?.ForTable(table.Id);
        if (account is not null && IsOnline)
        {
            // La copia de disco puede ser de hace horas: para cobrar hace falta
            // lo que hay ahora mismo, y el Version que vale para escribir.
            try
            {
                // On PosApiException the cached copy is kept. A later write with its old Version
                // will then come back as ORDER_CONFLICT.
                account = await _tables.GetAsync(account.Id);
            }
            catch (PosApiException)
            {
                // Sin red de verdad: se trabaja con la copia y se conflicta si cambia.
            }
        }

        Table = table;
        Guests = guests ?? account?.Guests;
        OrderType = SaleOrderType.Table;
        // A closed account is never loaded. The table is still assigned, so new lines go to it as
        // a fresh order.
        Account = account is { IsOpen: true } ? account : null;
        // The start time is set only on the first assignment. Changing table keeps the original
        // start time of the ticket.
        _startedAt ??= _clock.GetLocalNow();
        DismissBanner();
        Recalculate();
    }

    private void ReleaseTable()
    {
        if (Table is null && Account is null)
        {
            return;
        }
        ClearTableContext();
        Recalculate();
    }

    private void ClearTableContext()
    {
        Table = null;
        Guests = null;
        Account = null;
        _roundRequestId = null;
        _roundRequestKey = null;
    }

    // ── Ronda ──

    private bool CanSend() => Lines.Count > 0 && !IsSending;

    [RelayCommand(CanExecute = nameof(CanSend))]
    private async Task SendToKitchenAsync()
    {
        // Sin conexión no se puede mandar: lo nuevo se aparca en la mesa en este TPV.
        if (!IsOnline && Table is not null)
        {
            await ParkAtTableAsync();
            return;
        }

        // The title is read before sending because the reset after a successful send clears the
        // table context. After that, DestinationTitle would no longer name this table.
        string destino = DestinationTitle;
        (OpenOrder cuenta, int? ronda)? result = await SendRoundAsync(sendToKitchen: true);
        if (result is null)
        {
            return;
        }

        // The cart is reset only after a successful send. On failure the lines stay on screen so
        // they can be sent again.
        ResetCart();
        BannerIsWarning = false;
        BannerText = result.Value.ronda is int r
            ? $"{destino} · ronda {r} marchada"
            : destino + " · comanda marchada";
        KitchenNoticeIsWarning = false;
        // The outstanding balance is total minus paid. For example, 5000 and 2000 show 3000 cents,
        // formatted as money.
        KitchenNotice = $"Cuenta #{result.Value.cuenta.OrderNumber} · {Money.FromCents(result.Value.cuenta.TotalCents - result.Value.cuenta.PaidCents).ToDisplayString()} sin cobrar";
    }

    /// <summary>
    /// Manda lo del ticket a la mesa. Devuelve la cuenta y el número de ronda, o
    /// null si cancela o falla. No limpia el ticket: eso es del llamador.
    /// </summary>
    private async Task<(OpenOrder cuenta, int? ronda)?> SendRoundAsync(bool sendToKitchen)
    {
        string? roundKey = RoundKey();
        // The idempotency id must follow the round's contents, because the server rejects the same
        // key when it comes with a different round. RoundKey includes every line plus the table
        // and account ids. Editing, adding or removing a line, or switching table, gives a new
        // key, and that drops the old id.
        if (_roundRequestId is { } && _roundRequestKey != roundKey)
        {
            // La clave debe seguir la composición de la ronda: el servidor
            // rechaza la misma clave con otra ronda.
            _roundRequestId = null;
        }

        // Without a loaded account, the table's open account comes from the last snapshot; with
        // none, the round opens a new account on the table.
        OpenOrder? before = Account ?? (Table is { } mesa ? _tables.Current?.ForTable(mesa.Id) : null);
        var lines = Lines.Select(l => l.ToAccountLine()).ToList();
        // The id is reused while the composition stays the same. A retry after a network error or
        // conflict then carries the same id, so the server can recognise a round it may already
        // have applied and not add it twice. Only a successful send drops it.
        _roundRequestId ??= PosIds.New();
        _roundRequestKey = roundKey;
        IsSending = true;

        try
        {
            (OpenOrder sent, int? round) = await SendLinesAsync(before, Table?.Id, Guests, _roundRequestId, lines, sendToKitchen);
            Account = sent.IsOpen ? sent : null;
            // The next round starts with a fresh idempotency id rather than replaying this one.
            _roundRequestId = null;
            _roundRequestKey = null;
            return (sent, round);
        }
        catch (PosApiException ex) when (ex.Code == "ORDER_CONFLICT" && before is not null)
        {
            await ShowConflictAsync(before, ex, "No se ha añadido nada: repasa lo de la mesa y vuelve a mandar la ronda desde el ticket.");
            return null;
        }
        catch (PosApiException ex)
        {
            await _overlay.AlertAsync(sendToKitchen ? "No se ha podido mandar a cocina" : "No se ha podido guardar la ronda", AccountText.Error(ex));
            return null;
        }
        finally
        {
            IsSending = false;
        }
    }

    /// <summary>
    /// Manda líneas a la mesa: una ronda en <paramref name="account"/> o, sin cuenta, una cuenta
    /// nueva en la mesa. <paramref name="clientRequestId"/> es la clave de idempotencia. Devuelve
    /// la cuenta y el número de ronda.
    /// </summary>
    internal async Task<(OpenOrder Account, int? Round)> SendLinesAsync(
        OpenOrder? account, string? tableId, int? guests, string clientRequestId, List<AccountLineInput> lines, bool sendToKitchen)
    {
        if (account is null)
        {
            OpenAccountResponse opened = await _tables.OpenAsync(new OpenAccountRequest
            {
                TpvUserId = _session.RequireUser().Id,
                ClientRequestId = clientRequestId,
                OrderType = SaleOrderType.Table,
                TableId = tableId,
                Guests = guests,
                Lines = lines,
                SendToKitchen = sendToKitchen,
            });
            return (opened.Account, opened.Round);
        }

        AddRoundResponse added = await _tables.AddRoundAsync(account.Id, new AddRoundRequest
        {
            TpvUserId = _session.RequireUser().Id,
            ExpectedVersion = account.Version,
            ClientRequestId = clientRequestId,
            Lines = lines,
            SendToKitchen = sendToKitchen,
        });
        return (added.Account, added.Round);
    }

    /// <summary>Clave de la composición de la ronda para la idempotencia.</summary>
    private string RoundKey() => string.Join('|', Lines.Select(l =>
        $"{l.ProductId}:{l.Quantity}:{string.Join(',', l.Modifiers.Select(m => m.ModifierId))}:{l.Notes}:{l.Course}:{Table?.Id}:{Account?.Id}"));

    /// <summary>
    /// Otro puesto ha movido la cuenta. Si el conflicto trae la cuenta nueva, se
    /// usa; si no, se vuelve a leer. Se avisa de lo que cambió.
    /// </summary>
    private async Task ShowConflictAsync(OpenOrder before, PosApiException ex, string advice)
    {
        OpenOrder? current = ex.Conflict?.Account;
        // A NOT_OPEN conflict means the account is closed, so rereading it is pointless. Any other
        // conflict without an attached account is reread. A failed reread leaves current as null,
        // and Changes has to cope with that.
        if (current is null && ex.Conflict?.Reason is not "NOT_OPEN")
        {
            try
            {
                current = await _tables.GetAsync(before.Id);
            }
            catch (PosApiException)
            {
                current = null;
            }
        }

        IReadOnlyList<string> cambios = AccountText.Changes(before, current, ex.Conflict?.Reason);
        if (current is { IsOpen: true })
        {
            Account = current;
        }
        else if (Account?.Id == before.Id)
        {
            // If the account we had is gone, fall back to a different open account on the same
            // table from the cached floor, if there is one. Otherwise unload the account.
            Account = Table is { } mesa && _tables.Current?.ForTable(mesa.Id) is { } otra && otra.Id != before.Id
                ? otra
                : null;
        }

        await _overlay.AlertAsync(
            "La cuenta de la " + AccountText.TableTitle(before.TableName ?? Table?.Name).ToLowerInvariant() + " ha cambiado",
            string.Join(Environment.NewLine, cambios.Select(c => "• " + c)) + Environment.NewLine + Environment.NewLine + advice);
    }

    /// <summary>
    /// Cobra la cuenta de mesa con lo que haya en pantalla: primero manda lo
    /// nuevo a cocina, luego lee la cuenta tal cual quedó, la enseña y cobra.
    /// </summary>
    private async Task ChargeAccountAsync()
    {
        if (!IsOnline)
        {
            await _overlay.AlertAsync("Sin conexión", "Una cuenta de mesa solo se cobra con conexión (el servidor tiene que confirmar el cobro). Puedes aparcar lo nuevo en la mesa.");
            return;
        }

        OpenOrder ctx = Account!;
        // The expected amount is taken before sending, from the copy on screen plus the new lines.
        // For example, total 5000, paid 2000 and new lines 1500 give 4500. The balance is clamped
        // at zero so an overpaid account does not cancel out new lines.
        long expected = Math.Max(0, ctx.TotalCents - ctx.PaidCents) + (Lines.Count > 0 ? NewLinesTotalCents() : 0);

        OpenOrder account;
        if (Lines.Count > 0)
        {
            (OpenOrder cuenta, int? ronda)? sent = await SendRoundAsync(sendToKitchen: true);
            if (sent is null)
            {
                return;
            }
            account = sent.Value.cuenta;
            // Lo nuevo ya está en la cuenta: si se cancela el cobro no debe volver a mandarse.
            Lines.Clear();
        }
        else
        {
            try
            {
                account = await _tables.GetAsync(ctx.Id);
            }
            catch (PosApiException ex)
            {
                await _overlay.AlertAsync("No se pudo leer la cuenta", AccountText.Error(ex));
                return;
            }

            if (!account.IsOpen)
            {
                Account = null;
                await _overlay.AlertAsync("Cuenta cerrada", "Esta cuenta ya no está abierta: se ha cobrado o juntado en otro puesto.");
                return;
            }

            Account = account;
        }

        // This is the amount the server now reports. If it differs from the expected amount,
        // another terminal changed the account in between, and the user must confirm the new
        // figure before charging.
        long due = Math.Max(0, account.TotalCents - account.PaidCents);
        if (due != expected && !await _overlay.ConfirmAsync(
            "El total ha cambiado",
            $"La cuenta suma {Money.FromCents(due).ToDisplayString()} (en pantalla había {Money.FromCents(expected).ToDisplayString()}): otro puesto la ha modificado. ¿Cobrar {Money.FromCents(due).ToDisplayString()}?",
            "Cobrar",
            danger: false,
            cancelText: "Cancelar"))
        {
            return;
        }

        TableSpot? table = Table;
        PaymentOutcome? outcome = await _checkout.ChargeServerAccountAsync(
            account,
            table is null ? DestinationTitle : AccountText.TableTitle(table.Name),
            $"#{account.OrderNumber} · el servidor confirma el cobro antes de imprimir");
        if (outcome is null)
        {
            // The floor is refreshed even when the charge is cancelled or fails. The server may
            // already have changed the account's state.
            await _tables.RefreshAsync();
            return;
        }

        ResetCart();
        await _tables.RefreshAsync();
        await AfterIssuedAsync(outcome.Issued, outcome.ChangeCents, outcome.PrintReceipt);
    }

    /// <summary>
    /// Saca de una cuenta lo que pida la ficha (una ración, toda la línea…).
    /// </summary>
    private async Task RemoveAccountLineAsync(AccountLineViewModel lineVm, int? quantity)
    {
        OpenOrder? account = Account;
        if (account is null)
        {
            return;
        }

        // «Quitar · PIN»: a dish already in the kitchen is removed only by a manager, who
        // authorises with a PIN when the session may not; the authoriser is recorded.
        string? actor = lineVm.IsSentToKitchen && !CanRemoveSentLines
            ? await _actions.AuthorizeAsync([Core.Permissions.TpvAction.CancelOrder], "Quitar de la cuenta", lineVm.Name + " ya está en cocina.")
            : _session.RequireUser().Id;
        if (actor is null)
        {
            return;
        }

        try
        {
            RemoveLineResponse removed = await _tables.RemoveLineAsync(account.Id, lineVm.Line.Id, new RemoveLineRequest
            {
                TpvUserId = actor,
                ExpectedVersion = account.Version,
                ClientRequestId = PosIds.New(),
                Quantity = quantity,
            });
            _overlay.Toast("Quitado de la cuenta", ToastKind.Success);
            // The server's copy replaces the one on screen; a closed account is unloaded.
            ReplaceIfLoaded(removed.Account);
        }
        catch (PosApiException ex) when (ex.Code == "ORDER_CONFLICT")
        {
            await ShowConflictAsync(account, ex, "No se ha quitado. Repasa la cuenta y vuelve a intentarlo.");
        }
        catch (PosApiException ex)
        {
            await _overlay.AlertAsync("No se ha quitado", AccountText.Error(ex));
        }
    }

    /// <summary>Elige el pase de la línea del ticket.</summary>
    [RelayCommand]
    private async Task ChooseCourseAsync()
    {
        if (SelectedLine is not { } line)
        {
            return;
        }

        string? picked = await _overlay.ShowAsync<string>(new ChoiceDialogViewModel(
            "Pase de " + line.Name,
            "Los segundos y los postres esperan en cocina hasta que se marchan.",
            [
                new ChoiceOption("0", "Sale ya", "Bebidas, raciones para compartir…", ChoiceKind.Neutral, IsSelected: line.Course is null),
                new ChoiceOption("1", Courses.Plural(1), IsSelected: line.Course == 1),
                new ChoiceOption("2", Courses.Plural(2), IsSelected: line.Course == 2),
                new ChoiceOption("3", Courses.Plural(3), IsSelected: line.Course == 3),
            ],
            "Cancelar"));

        if (picked is not null)
        {
            // "0" stands for "Sale ya", which is stored as no course (null). Other keys are the
            // course number.
            line.Course = picked == "0" ? null : int.Parse(picked, CultureInfo.InvariantCulture);
            Recalculate();
        }
    }

    /// <summary>Opciones de la cuenta de mesa según su estado, para la pantalla de Más.</summary>
    private IEnumerable<ChoiceOption> AccountOptions(OpenOrder account)
    {
        // One fire option appears for each pending course, in ascending order.
        foreach (int course in (account.PendingCourses ?? []).Order())
        {
            yield return new ChoiceOption("fire:" + course, "Marchar " + Courses.Plural(course).ToLowerInvariant(), "La cocina empieza el pase.", ChoiceKind.Primary);
        }

        yield return new ChoiceOption("prebill", "Imprimir cuenta", "Pre-cuenta para la mesa (no es factura).");
        yield return new ChoiceOption("guests", "Comensales", AccountText.Guests(account.Guests) is { Length: > 0 } c ? c : "Sin indicar");

        yield return new ChoiceOption("account-discount", account.DiscountCents > 0 ? "Cambiar el descuento de la cuenta" : "Descuento en la cuenta", "Porcentaje que se guarda en la cuenta (cajero o encargado).");
        yield return new ChoiceOption("account-customer", account.CustomerName is { Length: > 0 } accountCustomer ? "Cliente: " + accountCustomer : "Cliente de la cuenta", "Buscar la ficha o escribir nombre y teléfono.");
        yield return new ChoiceOption("account-notes", string.IsNullOrWhiteSpace(account.Notes) ? "Notas de la cuenta" : "Cambiar las notas de la cuenta", account.Notes);
        yield return new ChoiceOption("move", "Mover / juntar", "A otra mesa; si está ocupada, se juntan las cuentas.");
        yield return new ChoiceOption("release", "Cerrar la cuenta en pantalla", "La cuenta sigue abierta en su mesa; el ticket vuelve a mostrador.");
        yield return new ChoiceOption("account-cancel", "Anular la cuenta", "Sin cobrar: se cierra con un motivo (encargado).", ChoiceKind.Danger);
    }

    /// <summary>Ejecuta una opción de la cuenta de mesa; devuelve si la atendió.</summary>
    private async Task<bool> RunAccountOptionAsync(string key)
    {
        OpenOrder? account = Account;
        if (account is null)
        {
            return false;
        }

        if (key.StartsWith("fire:", StringComparison.Ordinal))
        {
            // The "fire:" prefix is five characters long, so the rest is the course number written
            // by AccountOptions.
            await FireCourseAsync(account, int.Parse(key[5..], CultureInfo.InvariantCulture));
            return true;
        }

        switch (key)
        {
            case "prebill":
                await PrintPreBillAsync(account);
                break;
            case "guests":
                await EditGuestsAsync(account);
                break;
            case "account-discount":
                await DiscountAccountAsync(account);
                break;
            case "account-customer":
                await EditAccountCustomerAsync(account);
                break;
            case "account-notes":
                await EditAccountNotesAsync(account);
                break;
            case "account-cancel":
                await CancelAccountAsync(account);
                break;
            case "move":
                await MoveAccountAsync(account);
                break;
            case "release":
                // Con líneas nuevas en el ticket se pide confirmación antes de soltar la mesa.
                if (Lines.Count == 0 || await _overlay.ConfirmAsync(
                    "Cerrar la cuenta en pantalla",
                    "Las " + ItemsText + " nuevas se quedan en el ticket como mostrador.",
                    "Cerrar", danger: false, cancelText: "Cancelar"))
                {
                    ReleaseTable();
                    OrderType = SaleOrderType.Counter;
                }
                break;
            default:
                return false;
        }

        return true;
    }

    /// <summary>Marcha los cursos de un pase de la cuenta.</summary>
    public async Task FireCourseAsync(OpenOrder account, int course)
    {
        ArgumentNullException.ThrowIfNull(account);

        try
        {
            // ExpectedVersion makes the server reject the write if another terminal changed the
            // account since this copy was read. That rejection arrives as ORDER_CONFLICT.
            FireCourseResponse fired = await _tables.FireCourseAsync(account.Id, new FireCourseRequest
            {
                TpvUserId = _session.RequireUser().Id,
                ExpectedVersion = account.Version,
                Course = course,
            });
            ReplaceIfLoaded(fired.Account);
            _overlay.Toast(fired.FiredLines > 0 ? "Marchando " + Courses.Plural(course).ToLowerInvariant() : Courses.Plural(course) + " ya estaban marchados", ToastKind.Success);
        }
        catch (PosApiException ex) when (ex.Code == "ORDER_CONFLICT")
        {
            await ShowConflictAsync(account, ex, "No se ha marchado. Repasa la cuenta y vuelve a intentarlo.");
        }
        catch (PosApiException ex)
        {
            await _overlay.AlertAsync("No se ha marchado", AccountText.Error(ex));
        }
    }

    /// <summary>Mueve la cuenta a otra mesa o la junta con la de destino si está ocupada.</summary>
    public async Task<OpenOrder?> MoveAccountAsync(OpenOrder account)
    {
        ArgumentNullException.ThrowIfNull(account);

        TableFloor floor = await _tables.GetFloorAsync();
        TablePick? pick = await _overlay.ShowAsync<TablePick>(new TablePickerDialogViewModel(
            "Mover la cuenta de la " + AccountText.TableTitle(account.TableName).ToLowerInvariant(),
            "Elige la mesa de destino. Si tiene cuenta abierta, se juntan.",
            floor,
            _tables.Current,
            [],
            _clock.GetUtcNow(),
            null,
            null,
            false,
            account.TableId));

        return pick is null ? null : await MoveCoreAsync(account, pick.Table);
    }

    /// <summary>Mueve la cuenta cargada: la mesa se conoce, se pide confirmación si la hay que juntar.</summary>
    private async Task MoveLoadedAccountAsync(OpenOrder account, TableSpot target)
    {
        if (!IsOnline)
        {
            await _overlay.AlertAsync("Sin conexión", "Mover una cuenta de mesa necesita conexión.");
            return;
        }

        await MoveCoreAsync(account, target);
    }

    private async Task<OpenOrder?> MoveCoreAsync(OpenOrder account, TableSpot target)
    {
        // Whether the target table is occupied is judged from the cached floor. The server decides
        // the real merge, and moved.Merged reports what happened.
        OpenOrder? occupied = _tables.Current?.ForTable(target.Id);
        if (occupied is not null && !await _overlay.ConfirmAsync(
            "Juntar mesas",
            $"La {AccountText.TableTitle(target.Name).ToLowerInvariant()} tiene cuenta abierta ({Money.FromCents(occupied.TotalCents - occupied.PaidCents).ToDisplayString()}). Las dos cuentas se juntan en una.",
            "Juntar",
            danger: false,
            cancelText: "Cancelar"))
        {
            return null;
        }

        _movingAccountId = account.Id;
        try
        {
            MoveAccountResponse moved = await _tables.MoveAsync(account.Id, new MoveAccountRequest
            {
                TpvUserId = _session.RequireUser().Id,
                ExpectedVersion = account.Version,
                TableId = target.Id,
            });

            // A merge can return a different account id, so either id counts as the loaded
            // account. A move of some other account leaves the screen untouched.
            if (Account?.Id == account.Id || Account?.Id == moved.Account.Id)
            {
                Table = target;
                Account = moved.Account;
            }
            _overlay.Toast(moved.Merged ? "Cuentas juntadas en la " + AccountText.TableTitle(target.Name).ToLowerInvariant() : "Cuenta movida a la " + AccountText.TableTitle(target.Name).ToLowerInvariant(), ToastKind.Success);
            return moved.Account;
        }
        catch (PosApiException ex) when (ex.Code == "ORDER_CONFLICT")
        {
            await ShowConflictAsync(account, ex, "No se ha movido. Repasa la cuenta y vuelve a intentarlo.");
        }
        catch (PosApiException ex)
        {
            await _overlay.AlertAsync("No se ha movido", AccountText.Error(ex));
        }
        finally
        {
            _movingAccountId = null;
        }

        return null;
    }

    /// <summary>Pre-cuenta de la mesa en pantalla: cuenta de mesa, no caja.</summary>
    public async Task PrintPreBillAsync(OpenOrder account)
    {
        ArgumentNullException.ThrowIfNull(account);

        try
        {
            // The server computes the pre-bill from its current lines, not from the copy on screen.
            PreBillResponse response = await _tables.PreBillAsync(account.Id, new PreBillRequest
            {
                TpvUserId = _session.RequireUser().Id,
                ExpectedVersion = account.Version,
            });
            ReplaceIfLoaded(response.Account);
            PrintResult printed = await _checkout.PrintPreBillAsync(response.Bill);
            if (printed.Ok)
            {
                _overlay.Toast("Cuenta impresa", ToastKind.Success);
            }
            else
            {
                await _overlay.AlertAsync("No se ha podido imprimir", printed.Error);
            }
        }
        catch (PosApiException ex) when (ex.Code == "ORDER_CONFLICT")
        {
            await ShowConflictAsync(account, ex, "No se ha impreso la cuenta. Repasa la cuenta y vuelve a intentarlo.");
        }
        catch (PosApiException ex)
        {
            await _overlay.AlertAsync("No se ha podido imprimir", AccountText.Error(ex));
        }
    }

    /// <summary>Número de comensales de una cuenta de mesa.</summary>
    public async Task EditGuestsAsync(OpenOrder account)
    {
        ArgumentNullException.ThrowIfNull(account);

        string? picked = await _overlay.ShowAsync<string>(new ChoiceDialogViewModel(
            "Comensales",
            AccountText.TableTitle(account.TableName),
            Enumerable.Range(1, 8).Select(n => new ChoiceOption(n.ToString(CultureInfo.InvariantCulture), AccountText.Guests(n), IsSelected: account.Guests == n)),
            "Cancelar"));

        if (picked is not null)
        {
            await UpdateGuestsAsync(account, int.Parse(picked, CultureInfo.InvariantCulture));
        }
    }

    private async Task UpdateGuestsAsync(OpenOrder account, int guests)
    {
        try
        {
            OpenOrder updated = await _tables.UpdateAsync(account.Id, new UpdateAccountRequest
            {
                TpvUserId = _session.RequireUser().Id,
                ExpectedVersion = account.Version,
                Guests = new FieldChange<int?>(guests),
            });
            ReplaceIfLoaded(updated);
        }
        catch (PosApiException ex) when (ex.Code == "ORDER_CONFLICT")
        {
            await ShowConflictAsync(account, ex, "No se han cambiado los comensales. Vuelve a intentarlo.");
        }
        catch (PosApiException ex)
        {
            await _overlay.AlertAsync("No se han cambiado los comensales", AccountText.Error(ex));
        }
    }
}
