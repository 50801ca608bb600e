/*
 * Drives the cash-register screen: it reads the open session from ICashRegister and turns it into
 * observable rows for the day summary, movements, closed-shift history and shift statistics. It
 * also runs opening, cash in and out, closing and Z-report printing through overlay dialogs and
 * CheckoutService. RefreshAsync is the hub: a successful open, movement or close ends by calling
 * it, and besides movements it reloads only the tab currently shown. User names are fetched once
 * per load and passed down so rows show names instead of ids. Tab and pane flags combine into
 * derived visibility properties, whose change notifications are raised through generator
 * attributes or by hand in the partial change hooks.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ElbeVio.Pos.App.Navigation;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Cash;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Permissions;
using ElbeVio.Pos.Data.Cash;
using ElbeVio.Pos.Data.Sales;
using ElbeVio.Pos.Printing;
using ElbeVio.Pos.Sync;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>Caja: caja abierta o cerrada, su resumen del día, movimientos, apertura y cierre.</summary>
public sealed partial class CashViewModel : ViewModelBase, INavigationAware, ISectionPage
{
    /// <summary>
    /// Spanish culture used for the long opening-time text, so day and month names come out in
    /// Spanish; the next two fields hold the same culture for movement/history times and for
    /// shift-summary times.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Spanish = System.Globalization.CultureInfo.GetCultureInfo("es-ES");

    private static readonly System.Globalization.CultureInfo SpanishDates = System.Globalization.CultureInfo.GetCultureInfo("es-ES");

    private static readonly System.Globalization.CultureInfo SpanishShift = System.Globalization.CultureInfo.GetCultureInfo("es-ES");

    private readonly ICashRegister _cash;
    private readonly PosSession _session;
    private readonly IOverlayService _overlay;
    private readonly CheckoutService _checkout;
    private readonly ICatalogService _catalog;
    private readonly ParkedTickets _parked;
    private readonly ISalesStore _sales;
    private readonly ITableAccountsService? _accounts;
    /// <summary>
    /// Read for the age of open accounts and for the offline note time; the constructor falls back
    /// to the system clock when none is passed.
    /// </summary>
    private readonly TimeProvider _clock;
    /// <summary>
    /// Set only by CloseCashAsync, so ReprintZAsync does nothing until a close has happened in this
    /// instance.
    /// </summary>
    private ZReport? _lastZ;
    /// <summary>
    /// Session record of that last close, read back by id after closing; it supplies the print
    /// context and the counted cash for reprints.
    /// </summary>
    private CashSessionRecord? _lastSession;

    /// <summary>
    /// Rows of the open session's Z preview; cleared on every refresh and left empty while the
    /// register is closed.
    /// </summary>
    public ObservableCollection<SummaryRow> Summary { get; } = new();

    /// <summary>
    /// Result of the last close made here: the Z rows plus counted cash, difference and notes;
    /// shown while HasLastClose is true.
    /// </summary>
    public ObservableCollection<SummaryRow> LastClose { get; } = new();

    public ObservableCollection<CashMovementRowViewModel> Movements { get; } = new();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsClosed))]
    public partial bool IsOpen { get; private set; }

    /// <summary>
    /// Stays false while loading, so the closed view does not flash before the session is known;
    /// IsLoading starts true for that reason.
    /// </summary>
    public bool IsClosed => !IsOpen && !IsLoading;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsClosed))]
    public partial bool IsLoading { get; private set; } = true;

    [ObservableProperty]
    public partial string? OpenedText { get; private set; } = string.Empty;

    [ObservableProperty]
    public partial string ExpectedCashText { get; private set; } = string.Empty;

    [ObservableProperty]
    public partial bool HasLastClose { get; private set; }

    [ObservableProperty]
    public partial string? LastCloseTitle { get; private set; }

    [ObservableProperty]
    public partial string? Error { get; private set; }

    /// <summary>
    /// Permission getters read the session user on every access and are not observable;
    /// RefreshAsync raises their change notifications in its finally block.
    /// </summary>
    public bool CanOpen => _session.Can(TpvAction.OpenSession);

    public bool CanClose => _session.Can(TpvAction.CloseSession);

    /// <summary>
    /// Movements are allowed to anyone holding either the open or the close permission.
    /// </summary>
    public bool CanMove => _session.Can(TpvAction.OpenSession) || _session.Can(TpvAction.CloseSession);

    public string? OpenPermissionText => CanOpen ? null : UserText.MissingPermission(TpvAction.OpenSession);

    public CashViewModel(
        ICashRegister cash,
        PosSession session,
        IOverlayService overlay,
        CheckoutService checkout,
        ICatalogService catalog,
        ParkedTickets parked,
        ISalesStore sales,
        ITableAccountsService? accounts = null,
        TimeProvider? clock = null)
    {
        _cash = cash;
        _session = session;
        _overlay = overlay;
        _checkout = checkout;
        _catalog = catalog;
        _parked = parked;
        _sales = sales;
        _accounts = accounts;
        // An injected clock lets tests fix the current time; without one the system clock is used.
        _clock = clock ?? TimeProvider.System;
    }

    public PosSection Section => PosSection.Cash;

    /// <summary>Tickets recordados sin cobrar, para el aviso de cierre de caja.</summary>
    public int ParkedCount => _parked.Count;

    public bool HasParked => _parked.HasAny;

    /// <summary>
    /// Singular and plural wording; with a count of 3 it reads "3 tickets aparcados: caducan al
    /// cerrar la caja."
    /// </summary>
    public string ParkedText => _parked.Count == 1
        ? "1 ticket aparcado: caduca al cerrar la caja."
        : $"{_parked.Count} tickets aparcados: caducan al cerrar la caja.";

    public async Task OnNavigatedToAsync()
    {
        // Each visit to the section reloads everything, so data changed elsewhere shows up.
        await RefreshAsync();
    }

    [RelayCommand]
    public async Task RefreshAsync()
    {
        // Loading on makes IsClosed false until the session is known; Error is cleared so an old
        // message does not linger after a good reload.
        IsLoading = true;
        Error = null;
        try
        {
            // Parked tickets are reloaded first and their three computed properties raised by
            // hand, since they read _parked directly.
            await _parked.RefreshAsync();
            OnPropertyChanged(nameof(ParkedCount));
            OnPropertyChanged(nameof(HasParked));
            OnPropertyChanged(nameof(ParkedText));

            var session = await _cash.GetOpenSessionAsync();
            IsOpen = session is not null;

            // Cleared before any load, so a closed register or a failed load leaves no stale
            // preview rows.
            Summary.Clear();

            // Names are fetched once and shared by movements, history and shift summary.
            var names = await UserNamesAsync();
            await LoadMovementsAsync(session, names);
            // History and shift summary load only when their tab is active; ShowHistoryAsync and
            // ShowShiftSummaryAsync load them on switching.
            if (IsHistoryTab)
            {
                await LoadHistoryAsync(names);
            }

            if (IsSummaryTab)
            {
                await LoadShiftSummaryAsync(names);
            }

            // With no open session there are no accounts to warn about and no preview to show; the
            // finally block still ends loading and raises the permission notifications.
            if (session is null)
            {
                ClearOpenAccounts();

                return;
            }

            await LoadOpenAccountsAsync();

            // Users missing from the catalog show as "otro usuario" instead of their id.
            var opener = names.GetValueOrDefault(session.OpenedBy, "otro usuario");
            // The "(contado)" suffix appears only when the opening fund was counted, that is when
            // OpeningCount is present and not empty.
            OpenedText = $"Abierta por {opener} el {session.OpenedAt.ToString("dddd d 'de' MMMM 'a las' HH:mm", Spanish)}"
                + $" · Fondo {Money.FromCents(session.OpeningCents)}"
                + (session.OpeningCount is null || session.OpeningCount.IsEmpty ? string.Empty : " (contado)");

            var preview = await _cash.PreviewZReportAsync();
            // A preview without expected cash shows as zero.
            ExpectedCashText = Money.FromCents(preview.ExpectedCashCents ?? 0).ToDisplayString();

            foreach (var row in ZRows(preview))
            {
                Summary.Add(row);
            }
        }
        catch (PosException exception)
        {
            // Only PosException is turned into the Error text; any other exception propagates,
            // with the finally block still run.
            Error = exception.Message;
        }
        finally
        {
            IsLoading = false;
            // Permissions may differ after a reload, so their bindings are told to read them
            // again.
            OnPropertyChanged(nameof(CanOpen));
            OnPropertyChanged(nameof(CanClose));
            OnPropertyChanged(nameof(CanMove));
            OnPropertyChanged(nameof(OpenPermissionText));
        }
    }

    [RelayCommand]
    private async Task OpenCashAsync()
    {
        // Permission is checked here too, so running the command without permission shows an alert
        // instead of opening the register.
        if (!CanOpen)
        {
            await _overlay.AlertAsync("Abrir caja", UserText.MissingPermission(TpvAction.OpenSession));

            return;
        }

        // The checkout service reports whether the register was actually opened; only then is the
        // previous close hidden and the screen reloaded.
        if (await _checkout.OpenCashAsync())
        {
            HasLastClose = false;
            await RefreshAsync();
        }
    }

    [RelayCommand]
    private Task CashInAsync() => MovementAsync(CashMovementDirection.In);

    [RelayCommand]
    private Task CashOutAsync() => MovementAsync(CashMovementDirection.Out);

    private async Task MovementAsync(CashMovementDirection direction)
    {
        // The alert names the open permission, although CanMove also accepts the close permission.
        if (!CanMove)
        {
            await _overlay.AlertAsync("Movimiento de caja", UserText.MissingPermission(TpvAction.OpenSession));

            return;
        }

        var isIn = direction == CashMovementDirection.In;
        // Two steps: amount first, then reason; a null result from either dialog cancels without
        // writing anything.
        var amount = await _overlay.ShowAsync<long?>(new AmountDialogViewModel(
            isIn ? "Entrada de efectivo" : "Salida de efectivo",
            isIn ? "Dinero que se mete en el cajón." : "Dinero que se saca del cajón.",
            "Siguiente"));
        if (amount is not { } cents)
        {
            return;
        }

        // The reason dialog offers preset reasons that depend on the direction and caps the text
        // at 500 characters; only a null result cancels.
        var reason = await _overlay.ShowAsync<string?>(new TextDialogViewModel(
            $"Motivo · {Money.FromCents(cents)}",
            "Queda en el cierre de caja.",
            isIn ? "Registrar entrada" : "Registrar salida",
            null,
            isIn
                ? ["Cambio para el cajón", "Devolución de préstamo", "Otro ingreso"]
                : ["Pago a proveedor", "Retirada a banco", "Compra de material", "Propinas al personal"],
            required: false,
            maxLength: 500));
        if (reason is null)
        {
            return;
        }

        try
        {
            // The movement is recorded under the current user; after success a sync is started and
            // the screen reloaded, so totals and expected cash include it.
            await _cash.AddMovementAsync(_session.RequireUser().Id, direction, cents, reason);
            _overlay.Toast($"{(isIn ? "Entrada" : "Salida")} de {Money.FromCents(cents)} registrada", ToastKind.Success);

            _checkout.KickSync();
            await RefreshAsync();
        }
        catch (PosException exception)
        {
            // A failed write shows its message and leaves the screen as it was.
            await _overlay.AlertAsync("No se pudo registrar", exception.Message);
        }
    }

    [RelayCommand]
    private async Task CloseCashAsync()
    {
        if (!CanClose)
        {
            await _overlay.AlertAsync("Cerrar caja", UserText.MissingPermission(TpvAction.CloseSession));

            return;
        }

        // The preview is fetched before any prompt, so a failure aborts the close early; it also
        // feeds the close dialog and the expected cash shown while counting.
        ZReport preview;
        try
        {
            preview = await _cash.PreviewZReportAsync();
        }
        catch (PosException exception)
        {
            await _overlay.AlertAsync("Cerrar caja", exception.Message);

            return;
        }

        // Parked tickets are reloaded so the warning uses the current count, and the user can back
        // out before they expire.
        await _parked.RefreshAsync();
        if (_parked.Count > 0)
        {
            var parked = _parked.Count == 1 ? "Hay 1 ticket aparcado" : $"Hay {_parked.Count} tickets aparcados";
            var goOn = await _overlay.ConfirmAsync(
                "Tickets aparcados",
                parked + " sin cobrar. Al cerrar la caja caducan y ya no se podrán recuperar. Recupéralos y cóbralos antes si hace falta.",
                "Cerrar igualmente",
                danger: true,
                cancelText: "Volver");
            if (!goOn)
            {
                return;
            }
        }

        // Las cuentas abiertas son otro turno: este cierre las deja pendientes y avisa.
        await LoadOpenAccountsAsync();
        // The list was just reloaded; the confirm dialog runs only when unpaid accounts exist, and
        // declining it cancels the close.
        if (HasOpenAccounts && !await _overlay.ConfirmAsync(
            "Cuentas sin cobrar",
            OpenAccountsText + ": " + OpenAccountsList + ". No entran en este cierre: se cobran después, en el turno que esté abierto.",
            "Cerrar igualmente",
            danger: true,
            cancelText: "Volver"))
        {
            return;
        }

        // The close dialog gets the preview and two callbacks that open nested dialogs: the count
        // dialog, seeded with the previous count and the expected cash, and the notes dialog,
        // seeded with the current notes.
        var dialog = new CloseCashDialogViewModel(
            preview,
            previous => _overlay.ShowAsync<CashCount?>(
                new CashCountDialogViewModel("Contar el efectivo del cajón", previous, preview.ExpectedCashCents)),
            current => _overlay.ShowAsync<string?>(new TextDialogViewModel(
                "Notas del cierre",
                "Salen en el Z impreso y en el historial de cierres (máximo 500 caracteres).",
                "Guardar notas",
                current,
                ["Faltan monedas de cambio", "Descuadre por cambio mal dado", "Retirada a banco pendiente", "Incidencia con el datáfono", "Propinas repartidas"],
                required: false,
                maxLength: 500)),
            openAccountsWarning: HasOpenAccounts ? OpenAccountsText + ": no entran en este cierre." : null);

        // The dialog returns the cents taken out of the drawer, or null on cancel; the confirmed
        // count and notes are read from the dialog afterwards.
        var pulledCents = await _overlay.ShowAsync<long?>(dialog);
        if (pulledCents is not { } cents)
        {
            return;
        }

        CashCloseResult result;
        try
        {
            // A failed close shows its message and stops before any state of this view model
            // changes.
            result = await _cash.CloseAsync(_session.RequireUser().Id, cents, dialog.ConfirmedCount, dialog.Notes);
        }
        catch (PosException exception)
        {
            await _overlay.AlertAsync("No se pudo cerrar la caja", exception.Message);

            return;
        }

        // A sync is started right after the close is stored, before the screen work.
        _checkout.KickSync();

        // The value returned by the parked refresh is used as the number of tickets that expired
        // with the close; the warning toast shows only when it is positive.
        var expired = await _parked.RefreshAsync();
        if (expired > 0)
        {
            _overlay.Toast(SaleViewModel.ExpiredText(expired), ToastKind.Warning);
        }

        _lastZ = result.ZReport;
        // The closed session is read back by the id in the close event so reprints carry its data.
        _lastSession = await _cash.GetSessionAsync(result.Event.CashSessionId);

        // LastClose is rebuilt from the close result: Z rows first, then counted cash, the
        // difference and the notes when present.
        LastClose.Clear();
        foreach (var row in ZRows(result.ZReport))
        {
            LastClose.Add(row);
        }

        LastClose.Add(new SummaryRow("Efectivo contado", Money.FromCents(result.CountedCents).ToDisplayString(), IsStrong: true));
        LastClose.Add(new SummaryRow("Descuadre", DifferenceText(result.DifferenceCents), IsStrong: true));
        var notes = result.Event.Close.Notes;
        if (notes is not null)
        {
            LastClose.Add(new SummaryRow("Notas", notes, IsStrong: false));
        }

        // The screen is reloaded after the last close is shown and before printing, so a printer
        // failure only produces a warning toast while the register stays closed.
        LastCloseTitle = "Cierre Z · caja cerrada";
        HasLastClose = true;
        await RefreshAsync();

        // The first print is marked as not a copy; ReprintZAsync marks later ones as copies.
        var printed = await _checkout.PrintZReportAsync(
            result.ZReport,
            context: ZContext(_lastSession, result.CountedCents, copy: false));
        if (printed.Ok)
        {
            _overlay.Toast("Caja cerrada. Cierre Z impreso.", ToastKind.Success);
        }
        else
        {
            _overlay.Toast($"Caja cerrada. No se pudo imprimir el Z: {printed.Error}", ToastKind.Warning);
        }
    }

    [RelayCommand]
    private async Task ReprintZAsync()
    {
        if (_lastZ is null)
        {
            return;
        }

        // Counted cash comes from the stored session; with no session ZContext builds a bare
        // context holding only the counted value and the copy flag.
        var result = await _checkout.PrintZReportAsync(
            _lastZ,
            context: ZContext(_lastSession, _lastSession?.CountedCents, copy: true));
        _overlay.Toast(result.Ok ? "Cierre Z impreso" : $"No se pudo imprimir el Z: {result.Error}", result.Ok ? ToastKind.Success : ToastKind.Error);
    }

    [RelayCommand]
    private async Task PrintPreviewAsync()
    {
        try
        {
            // Without an open session there is nothing to preview and the command does nothing.
            var session = await _cash.GetOpenSessionAsync();
            if (session is null)
            {
                return;
            }

            var preview = await _cash.PreviewZReportAsync();
            // The preview of the open session is printed as an "Arqueo", not marked as a copy.
            var result = await _checkout.PrintZReportAsync(preview, context: ZReportPrintContext.FromSession(session, false));
            _overlay.Toast(result.Ok ? "Arqueo impreso" : $"No se pudo imprimir el arqueo: {result.Error}", result.Ok ? ToastKind.Success : ToastKind.Error);
        }
        catch (PosException exception)
        {
            await _overlay.AlertAsync("Arqueo", exception.Message);
        }
    }

    /// <summary>El contexto de impresión del Z: datos de la sesión, lo contado y si es copia.</summary>
    private static ZReportPrintContext ZContext(CashSessionRecord? session, long? counted, bool copy) =>
        session is null
            ? new ZReportPrintContext { CountedCents = counted, Copy = copy }
            : ZReportPrintContext.FromSession(session, copy) with { CountedCents = counted ?? session.CountedCents };

    /// <summary>
    /// A catalog that is not loaded gives an empty map; ToDictionary throws on duplicate user ids.
    /// </summary>
    private async Task<Dictionary<string, string>> UserNamesAsync() =>
        (await _catalog.GetLocalAsync())?.Users.ToDictionary(u => u.Id, u => u.Name, StringComparer.Ordinal)
        ?? new Dictionary<string, string>(StringComparer.Ordinal);

    /// <summary>
    /// Positive means surplus; for -250 the text is "Faltan" followed by 250 cents formatted, and 0
    /// gives "Cuadra".
    /// </summary>
    public static string DifferenceText(long differenceCents) => differenceCents switch
    {
        0 => "Cuadra",
        > 0 => "Sobran " + Money.FromCents(differenceCents).ToDisplayString(),
        _ => "Faltan " + Money.FromCents(-differenceCents).ToDisplayString(),
    };

    /// <summary>
    /// Lazy iterator: the null check runs on first enumeration, not at the call. The rows for
    /// refunds, discounts, tips and invoices appear only when they have values.
    /// </summary>
    public static IEnumerable<SummaryRow> ZRows(ZReport z)
    {
        ArgumentNullException.ThrowIfNull(z);

        // A missing count shows as "0", formatted without culture.
        yield return new SummaryRow("Tickets", (z.SalesCount ?? 0).ToString(System.Globalization.CultureInfo.InvariantCulture), IsStrong: false);
        if ((z.RefundCount ?? 0) > 0)
        {
            yield return new SummaryRow($"Abonos ({z.RefundCount})", Fmt(z.RefundsCents), false);
        }

        yield return new SummaryRow("Efectivo", Fmt(z.CashCents), IsStrong: false);
        yield return new SummaryRow("Tarjeta", Fmt(z.CardCents), IsStrong: false);
        yield return new SummaryRow("Otros", Fmt(z.OtherCents), IsStrong: false);
        yield return new SummaryRow("Total cobrado", Fmt(z.TotalSalesCents), IsStrong: true);
        if ((z.DiscountsCents ?? 0) != 0)
        {
            yield return new SummaryRow("Descuentos", Fmt(z.DiscountsCents), IsStrong: false);
        }

        if ((z.TipsCents ?? 0) != 0)
        {
            yield return new SummaryRow("Propinas", Fmt(z.TipsCents), IsStrong: false);
        }

        yield return new SummaryRow("Fondo inicial", Fmt(z.OpeningCashCents), IsStrong: false);
        yield return new SummaryRow("Entradas", Fmt(z.MovementsInCents), IsStrong: false);
        // Outgoing movements get a minus sign, except zero, which is shown plain.
        yield return new SummaryRow("Salidas", (z.MovementsOutCents ?? 0) == 0 ? Fmt(0) : "−" + Fmt(z.MovementsOutCents), IsStrong: false);
        yield return new SummaryRow("Efectivo esperado en caja", Fmt(z.ExpectedCashCents), IsStrong: true);
        if (z.FirstInvoiceNumber is not null)
        {
            yield return new SummaryRow("Facturas", z.FirstInvoiceNumber + " – " + z.LastInvoiceNumber, IsStrong: false);
        }
    }

    /// <summary>Histórico de caja: cada cierre que quedó en este equipo, con su Z diario.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsShiftTab))]
    [NotifyPropertyChangedFor(nameof(ShowClosed))]
    [NotifyPropertyChangedFor(nameof(ShowOpen))]
    public partial bool IsHistoryTab { get; private set; }

    /// <summary>Resumen del turno: el día y los acumulados del turno abierto o del último cerrado.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsShiftTab))]
    [NotifyPropertyChangedFor(nameof(ShowClosed))]
    [NotifyPropertyChangedFor(nameof(ShowOpen))]
    public partial bool IsSummaryTab { get; private set; }

    /// <summary>
    /// The shift view is the default when neither history nor summary is selected; ShowClosed and
    /// ShowOpen depend on it.
    /// </summary>
    public bool IsShiftTab => !IsHistoryTab && !IsSummaryTab;

    /// <summary>La caja del día: protagonista cuando no se está mirando un turno anterior.</summary>
    public bool ShowClosed => IsShiftTab && IsClosed;

    /// <summary>El día en curso: arriba, sin competir con el Z.</summary>
    public bool ShowOpen => IsShiftTab && IsOpen;

    /// <summary>El panel que el menú de arriba tiene encendido — el resumen del día cuando ninguno.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsSummaryPane))]
    public partial bool IsMovementsPane { get; private set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsSummaryPane))]
    public partial bool IsAccountsPane { get; private set; }

    /// <summary>
    /// The summary pane is the fallback whenever neither of the other two panes is on.
    /// </summary>
    public bool IsSummaryPane => !IsMovementsPane && !IsAccountsPane;

    /// <summary>
    /// Raised by hand from LoadOpenAccountsAsync and OnHasOpenAccountsChanged, since it reads the
    /// collection count.
    /// </summary>
    public string AccountsTabText => OpenAccounts.Count == 0 ? "Sin cobrar" : $"Sin cobrar ({OpenAccounts.Count})";

    [RelayCommand]
    private void ShowShift()
    {
        // No reload here: the shift view shows what the last refresh loaded.
        IsHistoryTab = false;
        IsSummaryTab = false;
    }

    [RelayCommand]
    private async Task ShowHistoryAsync()
    {
        // History is reloaded on every switch so new closes appear.
        IsSummaryTab = false;
        IsHistoryTab = true;
        var names = await UserNamesAsync();
        await LoadHistoryAsync(names);
    }

    [RelayCommand]
    private void ShowSummary()
    {
        // Turning both pane flags off selects the summary pane.
        IsMovementsPane = false;
        IsAccountsPane = false;
    }

    [RelayCommand]
    private void ShowMovements()
    {
        IsAccountsPane = false;
        IsMovementsPane = true;
    }

    [RelayCommand]
    private void ShowAccounts()
    {
        IsMovementsPane = false;
        // The accounts pane turns on only when there are accounts; otherwise both flags end false
        // and the summary pane shows.
        IsAccountsPane = HasOpenAccounts;
    }

    [ObservableProperty]
    public partial bool HasMovements { get; private set; }

    [ObservableProperty]
    public partial string MovementsTabText { get; private set; } = "Movimientos";

    [ObservableProperty]
    public partial string MovementsTotalsText { get; private set; } = string.Empty;

    private async Task LoadMovementsAsync(CashSessionRecord? session, IReadOnlyDictionary<string, string> names)
    {
        // Merges manual cash movements with cash refunds of the session into one list, newest
        // first, and builds the tab label and totals.
        Movements.Clear();

        if (session is null)
        {
            HasMovements = false;
            MovementsTabText = "Movimientos";
            MovementsTotalsText = string.Empty;

            return;
        }

        // Each row keeps its timestamp so both sources can be sorted together.
        var rows = new List<(DateTimeOffset At, CashMovementRowViewModel Row)>();
        long moveIn = 0, moveOut = 0, refunded = 0;

        foreach (var movement in await _cash.ListMovementsAsync(session.CashSessionId))
        {
            bool inward = movement.Direction == CashMovementDirection.In;
            if (inward)
            {
                moveIn += movement.AmountCents;
            }
            else
            {
                moveOut += movement.AmountCents;
            }

            rows.Add((movement.At, new CashMovementRowViewModel(
                movement.Reason,
                $"{(inward ? "Entrada" : "Salida")} · {movement.At.ToString("HH:mm", SpanishDates)} · {names.GetValueOrDefault(movement.TpvUserId, "otro usuario")}",
                (inward ? "+" : "−") + Money.FromCents(movement.AmountCents).ToDisplayString(),
                inward, false)));
        }

        // Un abono en efectivo sale de la caja: es un movimiento más.
        foreach (var stored in (await _sales.ListBySessionAsync(session.CashSessionId))
            .Where(s => s.Kind == SaleKind.Refund))
        {
            var sale = stored.ToSale();
            // Cash refunded is the negated sum of the refund's cash payments: cash payments
            // summing to -1500 give 1500, while a card-only refund gives 0 and is skipped.
            var cash = -sale.Payments.Where(p => p.Method == PaymentMethod.Cash).Sum(p => p.AmountCents);
            if (cash <= 0)
            {
                continue;
            }

            // Refunds are totalled apart, so the totals line lists them as Devoluciones instead of
            // adding them to Salidas.
            refunded += cash;
            rows.Add((stored.IssuedAt, new CashMovementRowViewModel(
                "Devolución en efectivo · abono " + stored.InvoiceNumber,
                "Abono · " + stored.IssuedAt.ToString("HH:mm", SpanishDates) + " · " + names.GetValueOrDefault(sale.TpvUserId, "otro usuario"),
                "−" + Money.FromCents(cash).ToDisplayString(),
                IsIn: false, IsRefund: true)));
        }

        // Newest first; OrderByDescending is stable, so rows with the same time keep their
        // insertion order.
        foreach (var (_, row) in rows.OrderByDescending(r => r.At))
        {
            Movements.Add(row);
        }

        HasMovements = Movements.Count > 0;
        // For 4 rows the tab reads "Movimientos (4)"; with none it is plain "Movimientos".
        MovementsTabText = Movements.Count == 0 ? "Movimientos" : $"Movimientos ({Movements.Count})";
        MovementsTotalsText = $"Entradas {Money.FromCents(moveIn).ToDisplayString()} · Salidas −{Money.FromCents(moveOut).ToDisplayString()}"
            + (refunded > 0 ? $" · Devoluciones −{Money.FromCents(refunded).ToDisplayString()}" : string.Empty);
    }

    public ObservableCollection<ClosedSessionRowViewModel> ClosedSessions { get; } = new();

    public ObservableCollection<SummaryRow> ClosedDetail { get; } = new();

    [ObservableProperty]
    public partial bool HasClosedSessions { get; private set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasClosedSelection))]
    [NotifyCanExecuteChangedFor(nameof(ReprintClosedCommand))]
    public partial ClosedSessionRowViewModel? SelectedClosed { get; private set; }

    public bool HasClosedSelection => SelectedClosed is not null;

    [ObservableProperty]
    public partial string? ClosedTitle { get; private set; }

    [ObservableProperty]
    public partial string? ClosedSubtitle { get; private set; }

    /// <summary>
    /// Name lookup used by Name; set by LoadHistoryAsync and read later by row selections, which go
    /// through SelectClosed.
    /// </summary>
    private IReadOnlyDictionary<string, string> _names = new Dictionary<string, string>(StringComparer.Ordinal);

    private async Task LoadHistoryAsync(IReadOnlyDictionary<string, string> names)
    {
        _names = names;
        // The selected session id is kept so a reload keeps the same close selected.
        var keep = SelectedClosed?.Session.CashSessionId;
        // At most 60 closed sessions are listed.
        var sessions = await _cash.ListClosedSessionsAsync(limit: 60);

        ClosedSessions.Clear();
        foreach (var session in sessions)
        {
            // Each row gets SelectClosed as its callback, so clicking a row selects it here.
            ClosedSessions.Add(new ClosedSessionRowViewModel(session, Name(session.ClosedBy), SelectClosed));
        }

        HasClosedSessions = ClosedSessions.Count > 0;

        // Falls back to the first row when the previous selection is gone or none existed.
        var selected = ClosedSessions.FirstOrDefault(r => r.Session.CashSessionId == keep) ?? ClosedSessions.FirstOrDefault();
        if (selected is null)
        {
            SelectedClosed = null;
            ClosedDetail.Clear();
        }
        else
        {
            SelectClosed(selected);
        }
    }

    /// <summary>
    /// A null user shows as a dash; an id missing from the map shows as "otro usuario".
    /// </summary>
    private string Name(string? userId) => userId is null ? "—" : _names.GetValueOrDefault(userId, "otro usuario");

    public void SelectClosed(ClosedSessionRowViewModel row)
    {
        ArgumentNullException.ThrowIfNull(row);

        foreach (var other in ClosedSessions)
        {
            // Reference equality marks exactly the given row as selected and clears every other.
            other.IsSelected = ReferenceEquals(other, row);
        }

        SelectedClosed = row;
        var session = row.Session;

        // An unclosed session falls back to its opening date for the title.
        ClosedTitle = "Cierre Z · " + (session.ClosedAt ?? session.OpenedAt).ToString("dd/MM/yyyy", SpanishDates);
        // The subtitle takes the first eight characters of the session id, so ids shorter than
        // that make the slice throw.
        ClosedSubtitle = "Turno " + session.CashSessionId[..8];

        ClosedDetail.Clear();
        ClosedDetail.Add(new SummaryRow("Apertura", session.OpenedAt.ToString("dd/MM HH:mm", SpanishDates) + " · " + Name(session.OpenedBy), false));
        ClosedDetail.Add(new SummaryRow("Cierre", (session.ClosedAt?.ToString("dd/MM HH:mm", SpanishDates)) + " · " + Name(session.ClosedBy), false));
        ClosedDetail.Add(new SummaryRow("Ventas (neto)", Money.FromCents(session.ZReport?.TotalSalesCents ?? 0).ToDisplayString(), true));
        ClosedDetail.Add(new SummaryRow("Efectivo teórico", Money.FromCents(session.ZReport?.ExpectedCashCents ?? 0).ToDisplayString(), false));
        // "(recuento)" marks closes counted coin by coin; missing counted cash shows as zero.
        ClosedDetail.Add(new SummaryRow("Efectivo contado" + (session.ClosingCount is null || session.ClosingCount.IsEmpty ? string.Empty : " (recuento)"), Money.FromCents(session.CountedCents ?? 0).ToDisplayString(), false));
        ClosedDetail.Add(new SummaryRow("Descuadre", row.DifferenceText, true));
        if (!string.IsNullOrWhiteSpace(session.ClosingNotes))
        {
            ClosedDetail.Add(new SummaryRow("Notas", session.ClosingNotes!, false));
        }

        var z = session.ZReport;
        if (z is not null)
        {
            // These two Z rows are filtered out by label because the detail already has sales and
            // expected cash rows; the labels must match ZRows text exactly.
            foreach (var line in ZRows(z).Where(r => r.Label is not ("Efectivo esperado en caja" or "Total cobrado")))
            {
                ClosedDetail.Add(line);
            }
        }
    }

    /// <summary>
    /// Re-evaluated whenever SelectedClosed changes, through the attribute on that property.
    /// </summary>
    private bool CanReprintClosed() => SelectedClosed?.Session.ZReport is not null;

    [RelayCommand(CanExecute = nameof(CanReprintClosed))]
    private async Task ReprintClosedAsync()
    {
        // The null-forgiving operators rely on CanReprintClosed having allowed the command.
        var session = SelectedClosed!.Session;
        var result = await _checkout.PrintZReportAsync(
            session.ZReport!,
            context: ZReportPrintContext.FromSession(session, copy: true));
        _overlay.Toast(result.Ok ? "Copia del cierre Z impresa" : $"No se pudo imprimir el Z: {result.Error}",
            result.Ok ? ToastKind.Success : ToastKind.Error);
    }

    /// <summary>Resumen del turno: lo que la sesión ha vendido hasta ahora.</summary>
    [ObservableProperty]
    public partial ShiftSummary? Shift { get; private set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasShiftSales))]
    public partial bool HasShift { get; private set; }

    /// <summary>
    /// Lifted nullable arithmetic: with no Shift the sum is null and the comparison is false; 0
    /// tickets and 0 refunds also give false.
    /// </summary>
    public bool HasShiftSales => HasShift && Shift?.TicketCount + Shift?.RefundCount > 0;

    public ObservableCollection<ShiftKpi> ShiftKpis { get; } = new();

    public ObservableCollection<SummaryRow> ShiftPayments { get; } = new();

    public ObservableCollection<ShiftBar> ShiftTypes { get; } = new();

    public ObservableCollection<SummaryRow> ShiftUsers { get; } = new();

    public ObservableCollection<SummaryRow> ShiftProducts { get; } = new();

    public ObservableCollection<ShiftBar> ShiftHours { get; } = new();

    [ObservableProperty]
    public partial string ShiftTitle { get; private set; } = "Resumen del turno";

    [ObservableProperty]
    public partial string? ShiftSubtitle { get; private set; }

    /// <summary>
    /// Null amounts are shown as zero.
    /// </summary>
    internal static string Fmt(long? c) => Money.FromCents(c ?? 0).ToDisplayString();

    internal static string Fmt(long c) => Money.FromCents(c).ToDisplayString();

    [RelayCommand]
    private async Task ShowShiftSummaryAsync()
    {
        // Unlike ShowShift, this reloads the summary on each switch.
        IsHistoryTab = false;
        IsSummaryTab = true;
        var names = await UserNamesAsync();
        await LoadShiftSummaryAsync(names);
    }

    private async Task LoadShiftSummaryAsync(IReadOnlyDictionary<string, string> names)
    {
        // Uses the open session or, when none is open, the most recent closed one.
        var session = await _cash.GetOpenSessionAsync()
            ?? (await _cash.ListClosedSessionsAsync(limit: 1)).FirstOrDefault();

        // Everything is cleared before filling, so a reload never appends to old rows.
        ClearShift();

        if (session is null)
        {
            ShiftTitle = "Resumen del turno";
            ShiftSubtitle = "Todavía no hay turnos de caja en este equipo.";

            return;
        }

        var shift = await _cash.GetShiftSummaryAsync(session.CashSessionId);
        Shift = shift;
        HasShift = true;
        ShiftTitle = session.IsOpen ? "Turno actual" : "Último turno (cerrado)";
        ShiftSubtitle = session.IsOpen
            ? $"Desde las {session.OpenedAt.ToString("HH:mm", SpanishShift)} del {session.OpenedAt.ToString("d MMM", SpanishShift)} · mismas cifras que el cierre Z"
            : $"{session.OpenedAt.ToString("dd/MM HH:mm", SpanishShift)} – {session.ClosedAt?.ToString("dd/MM HH:mm", SpanishShift)} · mismas cifras que su cierre Z";

        // The gross-sales and refund subtitles appear only when the shift has refunds.
        ShiftKpis.Add(new ShiftKpi("Ventas netas", Fmt(shift.SalesCents), shift.RefundCount > 0 ? "Bruto " + Fmt(shift.GrossSalesCents) : null));
        ShiftKpis.Add(new ShiftKpi("Tickets", shift.TicketCount.ToString(SpanishShift), shift.RefundCount > 0 ? DisplayText.Count(shift.RefundCount, "abono", "abonos") : null));
        ShiftKpis.Add(new ShiftKpi("Ticket medio", Fmt(shift.AverageTicketCents), null));
        ShiftKpis.Add(new ShiftKpi("Propinas", Fmt(shift.TipsCents), null));

        ShiftPayments.Add(new SummaryRow("Efectivo", Fmt(shift.CashCents), false));
        ShiftPayments.Add(new SummaryRow("Tarjeta", Fmt(shift.CardCents), false));
        if (shift.OtherCents != 0)
        {
            ShiftPayments.Add(new SummaryRow("Otros", Fmt(shift.OtherCents), false));
        }

        if (shift.RefundCount > 0)
        {
            ShiftPayments.Add(new SummaryRow($"Abonos ({shift.RefundCount})", Fmt(shift.RefundsCents), false));
        }

        if (shift.DiscountsCents != 0)
        {
            ShiftPayments.Add(new SummaryRow("Descuentos", Fmt(shift.DiscountsCents), false));
        }

        ShiftPayments.Add(new SummaryRow("Total cobrado", Fmt(shift.SalesCents), true));

        // Bars are scaled against the largest type, with 1 as the floor to avoid dividing by zero:
        // a max of 4000 and a type of 1000 give width 25; negative totals clamp to 0.
        var maxByType = Math.Max(1L, shift.ByType.Count == 0 ? 1 : shift.ByType.Max(t => t.SalesCents));
        foreach (var type in shift.ByType)
        {
            ShiftTypes.Add(new ShiftBar(
                type.Label,
                Fmt(type.SalesCents),
                DisplayText.Count(type.Count, "ticket", "tickets"),
                Math.Max(0d, 100d * type.SalesCents / maxByType)));
        }

        foreach (var user in shift.ByUser)
        {
            // The refund part is appended only for users who made refunds.
            var count = user.RefundCount > 0 ? " · " + DisplayText.Count(user.RefundCount, "abono", "abonos") : string.Empty;
            ShiftUsers.Add(new SummaryRow(
                $"{names.GetValueOrDefault(user.TpvUserId, "Otro usuario")} · {DisplayText.Count(user.TicketCount, "ticket", "tickets")}{count}",
                Fmt(user.SalesCents),
                false));
        }

        foreach (var product in shift.TopProducts)
        {
            ShiftProducts.Add(new SummaryRow(product.Units.ToString(SpanishShift) + " × " + product.Name, Fmt(product.AmountCents), false));
        }

        // Hour bars use the same scaling; the label keeps its first two characters, so each label
        // needs at least two.
        var maxHour = Math.Max(1L, shift.ByHour.Count == 0 ? 1 : shift.ByHour.Max(h => h.SalesCents));
        foreach (var hour in shift.ByHour)
        {
            ShiftHours.Add(new ShiftBar(hour.Label[..2], Fmt(hour.SalesCents), hour.Count.ToString(SpanishShift), Math.Max(0d, 100d * hour.SalesCents / maxHour)));
        }

        // Raised by hand because HasShiftSales also reads Shift, which has no notification tied to
        // it.
        OnPropertyChanged(nameof(HasShiftSales));
    }

    private void ClearShift()
    {
        Shift = null;
        HasShift = false;
        ShiftKpis.Clear();
        ShiftPayments.Clear();
        ShiftTypes.Clear();
        ShiftUsers.Clear();
        ShiftProducts.Clear();
        ShiftHours.Clear();
    }

    public ObservableCollection<OpenAccountRow> OpenAccounts { get; } = new();

    [ObservableProperty]
    public partial bool HasOpenAccounts { get; private set; }

    [ObservableProperty]
    public partial string? OpenAccountsText { get; private set; }

    [ObservableProperty]
    public partial string? OpenAccountsList { get; private set; }

    [ObservableProperty]
    public partial string? OpenAccountsNote { get; private set; }

    /// <summary>
    /// Refresca las cuentas abiertas sin cobrar del servidor.
    /// Sin red no falla nada: se queda la última copia y se dice cuándo se trajo.
    /// </summary>
    private async Task LoadOpenAccountsAsync()
    {
        // Without the accounts service the feature is off and the list stays empty.
        if (_accounts is null)
        {
            ClearOpenAccounts();

            return;
        }

        OpenAccountsSnapshot snapshot;
        try
        {
            // On a PosApiException the last cached snapshot is used instead; other exceptions
            // propagate.
            snapshot = await _accounts.RefreshAsync();
        }
        catch (PosApiException)
        {
            snapshot = _accounts.Current;
        }

        var now = _clock.GetUtcNow();
        // A null snapshot means no accounts; only chargeable orders with an amount due are kept,
        // oldest first.
        var accounts = (snapshot?.Orders ?? [])
            .Select(o => new ServerOrderRowViewModel(o, now, _ => { /* el cierre de caja no recupera mesas */ }))
            .Where(r => r.CanCharge && r.DueCents > 0)
            .OrderBy(r => r.Order.CreatedAt)
            .ToList();

        OpenAccounts.Clear();
        foreach (var account in accounts)
        {
            OpenAccounts.Add(new OpenAccountRow(account.Title, $"{account.ChannelText} · #{account.Order.OrderNumber} · {account.AgeText}", account.DueText));
        }

        HasOpenAccounts = accounts.Count > 0;
        OnPropertyChanged(nameof(AccountsTabText));
        var owed = accounts.Sum(a => a.DueCents);
        // For two accounts owing 3000 cents in all, it reads "2 cuentas abiertas sin cobrar" plus
        // the formatted total.
        OpenAccountsText = accounts.Count == 0
            ? null
            : (accounts.Count == 1 ? "1 cuenta abierta sin cobrar" : $"{accounts.Count} cuentas abiertas sin cobrar") + " · " + Money.FromCents(owed).ToDisplayString();

        // Titles are deduplicated, so several orders for the same table appear once in the list.
        var titles = accounts.Select(a => a.Title).Distinct(StringComparer.Ordinal).ToList();
        // Three titles give "A, B y C"; eight give the first five joined by commas plus "y 3 más".
        OpenAccountsList = titles.Count switch
        {
            0 => null,
            1 => titles[0],
            <= 6 => string.Join(", ", titles.Take(titles.Count - 1)) + " y " + titles[^1],
            _ => $"{string.Join(", ", titles.Take(5))} y {titles.Count - 5} más",
        };

        // The note appears only when the data is a cached copy, with the time it was fetched.
        OpenAccountsNote = snapshot is not null && !snapshot.IsLive
            ? "Sin conexión: copia de las " + DisplayText.LocalTime(snapshot.FetchedAt, _clock) + "."
            : null;
    }

    private void ClearOpenAccounts()
    {
        OpenAccounts.Clear();
        HasOpenAccounts = false;
        OpenAccountsText = null;
        OpenAccountsList = null;
        OpenAccountsNote = null;
    }

    /// <summary>
    /// ShowOpen and ShowClosed read IsOpen but are not covered by its generator attributes, so they
    /// are raised here.
    /// </summary>
    partial void OnIsOpenChanged(bool value)
    {
        OnPropertyChanged(nameof(ShowOpen));
        OnPropertyChanged(nameof(ShowClosed));
    }

    /// <summary>
    /// ShowClosed depends on IsClosed, which depends on IsLoading.
    /// </summary>
    partial void OnIsLoadingChanged(bool value)
    {
        OnPropertyChanged(nameof(ShowClosed));
    }

    /// <summary>
    /// When the last account disappears, the accounts pane is turned off so the summary pane shows
    /// instead of an empty list.
    /// </summary>
    partial void OnHasOpenAccountsChanged(bool value)
    {
        OnPropertyChanged(nameof(AccountsTabText));
        if (!value && IsAccountsPane)
        {
            IsAccountsPane = false;
        }
    }
}

/// <summary>Una cuenta abierta sin cobrar.</summary>
public sealed record OpenAccountRow(string Title, string Meta, string AmountText);
