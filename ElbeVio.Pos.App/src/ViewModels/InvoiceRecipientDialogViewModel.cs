using System.Collections.ObjectModel;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Invoicing;
using ElbeVio.Pos.Sync;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>
/// Recipient dialog for an invoice with fiscal data: NIF, name and
/// address, typed with the built-in keyboard.
///
/// Customer directory: when the shop has one, the cashier can also search
/// its fichas. Picking a row fills the fiscal fields and links the ticket
/// to that customer (<see cref="Linked"/>).
///
/// On confirm, <see cref="SaveAction"/> decides what happens with the
/// customer — a new ficha, completing the linked ficha's fiscal data, a
/// new ficha for another NIF, or nothing at all. The save is bounded by
/// <see cref="SaveTimeout"/> and NEVER costs the invoice: the dialog
/// always closes with the recipient.
/// </summary>
public sealed partial class InvoiceRecipientDialogViewModel : DialogViewModel<InvoiceRecipient>
{
    /// <summary>How long the customer save may take before the invoice goes out without it.</summary>
    public static readonly TimeSpan SaveTimeout = TimeSpan.FromSeconds(8);

    private readonly InvoiceCustomerOptions? _customers;
    private readonly string _clientRequestId = Guid.NewGuid().ToString();
    private CancellationTokenSource? _searchCts;

    /// <param name="customers">
    /// Directory and ticket customer; null when the shop has no directory
    /// (manual entry only).
    /// </param>
    public InvoiceRecipientDialogViewModel(InvoiceCustomerOptions? customers = null)
    {
        _customers = customers;

        // A shop without the directory keeps the compact dialog.
        Title = HasCustomerSearch ? "Datos del destinatario" : "Factura con datos fiscales";
        Subtitle = HasCustomerSearch
            ? "Si el cliente es fijo, busca su ficha o rellena los datos. Sin NIF sale una factura simplificada con su nombre."
            : "Para empresas y autónomos. Sin NIF, la factura sale con ese nombre como coinciden en su ficha fiscal. Para recibirla, conecta un lector o usa «Factura simplificada» con nombre y dirección en el paso anterior.";

        // The label promises to use the data for the customer only while the directory is online;
        // offline or without a directory the generic text is shown.
        ConfirmText = customers is { IsOnline: true } ? "Facturar con estos datos" : "Factura completa";
        Results = [];
    }

    /// <summary>
    /// The dialog with the caller's own texts, pre-filled with <paramref name="preset"/> (the
    /// ticket's fiscal data, when it has them).
    /// </summary>
    public InvoiceRecipientDialogViewModel(string title, string subtitle, string confirmText,
        RecipientInput? preset, InvoiceCustomerOptions? customers)
        : this(customers)
    {
        Title = title;
        Subtitle = subtitle;
        ConfirmText = confirmText;
        if (preset is not null)
        {
            Fill(preset);
        }
    }

    /// <inheritdoc />
    public override string Title { get; }

    /// <summary>The customer column makes the sheet wider.</summary>
    public override double PanelWidth => HasCustomerSearch ? 900 : 760;

    /// <summary>Shown under the title.</summary>
    public string Subtitle { get; }

    /// <summary>Label for the confirm button.</summary>
    public string ConfirmText { get; }

    /// <summary>True when the shop can search customers.</summary>
    public bool HasCustomerSearch => _customers != null;

    /// <summary>True when the directory is reachable.</summary>
    public bool IsOnline => _customers?.IsOnline ?? false;

    /// <summary>
    /// Pause before the first request; also covers operators who type fast.
    /// </summary>
    public TimeSpan DebounceDelay { get; set; } = TimeSpan.FromMilliseconds(250);

    // ---- Customer directory --------------------------------------------

    /// <summary>What the cashier types to find the customer's ficha.</summary>
    [ObservableProperty]
    private string _searchText = string.Empty;

    /// <summary>The matching fichas.</summary>
    public ObservableCollection<CustomerResultViewModel> Results { get; }

    /// <summary>
    /// What to say under the query: how to search, no matches, a failed
    /// search. Null = nothing worth saying.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSearchMessage))]
    public partial string? SearchMessage { get; private set; }

    /// <summary>True while (and only while) the shop has something to say under the query.</summary>
    public bool HasSearchMessage => !string.IsNullOrWhiteSpace(SearchMessage);

    /// <summary>A directory question is running (spinner).</summary>
    [ObservableProperty]
    public partial bool IsSearching { get; private set; }







    /// <summary>The keyboard is typing the search box, not a form field.</summary>
    [ObservableProperty]
    private bool _isSearchActive;

    /// <summary>
    /// The ficha the work was linked to. <see cref="SaveAsCustomer"/> then
    /// means "complete this ficha", not "open a new one".
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsLinked), nameof(LinkedText), nameof(SaveAction), nameof(CanSaveAsCustomer), nameof(SaveAsCustomerText))]
    public partial TicketCustomer? Linked { get; private set; }

    /// <summary>True while the sheet is a ficha's.</summary>
    public bool IsLinked => Linked is not null;

    /// <summary>"Ficha: name · NIF X".</summary>
    public string? LinkedText
    {
        get
        {
            var ticketCustomer = Linked;
            return ticketCustomer is null
                ? null
                : "Ficha: " + (string.IsNullOrWhiteSpace(ticketCustomer.Name) ? ticketCustomer.FiscalName : ticketCustomer.Name)
                    + (ticketCustomer.HasFiscal ? " · NIF " + ticketCustomer.FiscalNif : string.Empty);
        }
    }

    /// <summary>Open a ficha or update the linked one with this sheet.</summary>
    [ObservableProperty]
    private bool _saveAsCustomer = true;

    /// <summary>The customer's ficha is being saved; the confirm button waits.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ConfirmButtonText))]
    public partial bool IsSaving { get; private set; }





    /// <summary>
    /// What the confirm button does with the customer: create, complete
    /// the linked ficha's fiscal data, create a new ficha when the linked
    /// one belongs to another NIF, or nothing.
    /// </summary>
    public CustomerSaveAction SaveAction
    {
        get
        {
            var ticketCustomer = Linked;
            if (ticketCustomer is null)
            {
                return CustomerSaveAction.Create;
            }

            // The NIF on screen in its canonical form, for the comparison.
            var validated = TaxIdValidator.Validate(Nif);
            // An invalid or partial NIF is still compared in trimmed upper-case form, so "b1234 "
            // and "B1234" count as the same value while the cashier is typing.
            var canonicalNif = validated.IsValid ? validated.Value! : Nif.Trim().ToUpperInvariant();

            // A linked ficha with a NIF that differs from a non-empty NIF on screen means another
            // fiscal identity, so the linked ficha is left alone and a new one is offered; an
            // empty NIF on screen never triggers this.
            if (ticketCustomer.HasFiscal && !string.IsNullOrEmpty(canonicalNif) && !SameNif(ticketCustomer.FiscalNif, canonicalNif))
            {
                return CustomerSaveAction.CreateNew;
            }

            // "The same fiscal name" with different spacing must not look
            // like a change and offer an update that changes nothing.
            var stored = string.IsNullOrWhiteSpace(ticketCustomer.FiscalName)
                ? ticketCustomer.Name
                : ticketCustomer.FiscalName;
            // Both sides are trimmed before the ordinal comparison, so only a real change in name
            // or composed address counts; case differences still count as changes.
            var sameFiscal = string.Equals(stored?.Trim(), Name.Trim(), StringComparison.Ordinal)
                && string.Equals(ticketCustomer.FiscalAddress?.Trim(), Input.ComposeAddress(), StringComparison.Ordinal);

            // A ficha without fiscal data is always completed, even when its plain name matches
            // what was typed.
            return ticketCustomer.HasFiscal && sameFiscal
                ? CustomerSaveAction.None
                : CustomerSaveAction.Complete;
        }
    }

    /// <summary>False when there is nothing to write back (fiscal sheet equal to the ficha's).</summary>
    public bool CanSaveAsCustomer => HasCustomerSearch && SaveAction != CustomerSaveAction.None;

    /// <summary>"Guardar como cliente", or the variant for <see cref="SaveAction"/>.</summary>
    public string SaveAsCustomerText
    {
        get
        {
            return SaveAction switch
            {
                CustomerSaveAction.Complete => "Guardar estos datos fiscales en su ficha",
                CustomerSaveAction.CreateNew => "Guardar como cliente nuevo (otro NIF)",
                _ => "Guardar como cliente"
            };
        }
    }

    /// <summary>What the confirm button shows: "Guardando ficha…" while the save runs.</summary>
    public string ConfirmButtonText => IsSaving ? "Guardando ficha…" : ConfirmText;

    // ---- Form ------------------------------------------------------------

    /// <summary>NIF, CIF, NIE, NIF-IVA or passport. Empty = simplified invoice.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(NifHint), nameof(SaveAction), nameof(CanSaveAsCustomer), nameof(SaveAsCustomerText))]
    private string _nif = string.Empty;

    /// <summary>Name, business name or the purchaser's own name.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SaveAction), nameof(CanSaveAsCustomer), nameof(SaveAsCustomerText))]
    private string _name = string.Empty;

    /// <summary>Street and number, floor…</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SaveAction), nameof(CanSaveAsCustomer), nameof(SaveAsCustomerText))]
    private string _address = string.Empty;

    /// <summary>Postcode.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SaveAction), nameof(CanSaveAsCustomer), nameof(SaveAsCustomerText))]
    private string _postalCode = string.Empty;

    /// <summary>Town or city.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SaveAction), nameof(CanSaveAsCustomer), nameof(SaveAsCustomerText))]
    private string _city = string.Empty;

    /// <summary>Country the invoice is sent to.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SaveAction), nameof(CanSaveAsCustomer), nameof(SaveAsCustomerText))]
    private string _country = RecipientInput.DefaultCountry;

    /// <summary>The ficha the ticket ends up linked to, when there is one.</summary>
    public TicketCustomer? SavedCustomer { get; private set; }

    /// <summary>
    /// Why the shop could not store the customer's ficha; the invoice goes
    /// out anyway. Null when the ficha was stored or nothing asks for it.
    /// </summary>
    public string? SaveWarning { get; private set; }

    /// <summary>
    /// True when the directory answered the save with an existing ficha
    /// instead of creating a new one.
    /// </summary>
    public bool SavedExisting { get; private set; }

    /// <summary>Which field the keyboard is typing into.</summary>
    [ObservableProperty]
    private RecipientField _activeField = RecipientField.Nif;

    /// <summary>Shows the built-in keyboard.</summary>
    [ObservableProperty]
    private bool _showKeyboard = true;

    /// <summary>
    /// What the entered tax id looks like, once validated ("NIF válido",
    /// "NIE válido"…). Null while it is incomplete or malformed. The AEAT
    /// may still reject it: this only covers the format and the check digit.
    /// </summary>
    public string? NifHint
    {
        get
        {
            var result = TaxIdValidator.Validate(Nif);
            if (result is not { IsValid: true })
            {
                return null;
            }

            return result.Kind switch
            {
                TaxIdKind.Cif => "CIF válido",
                TaxIdKind.Nie => "NIE válido",
                TaxIdKind.NifIva => "NIF-IVA de " + result.Country,
                _ => "NIF válido"
            };
        }
    }

    /// <summary>Error shown next to the NIF field after a rejected save.</summary>
    [ObservableProperty]
    public partial string? NifError { get; private set; }

    /// <summary>Error shown next to the name after a rejected save.</summary>
    [ObservableProperty]
    public partial string? NameError { get; private set; }

    /// <summary>Error shown next to the address after a rejected save.</summary>
    [ObservableProperty]
    public partial string? AddressError { get; private set; }

    /// <summary>Error shown next to the place-of-supply fields after a rejected save.</summary>
    [ObservableProperty]
    public partial string? PlaceError { get; private set; }

    /// <summary>The raw entry, for tests and for the keyboard.</summary>
    public RecipientInput Input => new()
    {
        Nif = Nif,
        Name = Name,
        Address = Address,
        PostalCode = PostalCode,
        City = City,
        Country = Country
    };

    // ---- Search -----------------------------------------------------------

    /// <summary>
    /// Waits for the typing pause, then searches; a newer query cancels it.
    /// </summary>
    private async Task DebouncedSearchAsync(string query, CancellationToken ct)
    {
        try
        {
            if (DebounceDelay > TimeSpan.Zero)
            {
                // The delay runs on the options' clock, so tests can advance time instead of
                // waiting; a zero or negative DebounceDelay searches immediately.
                await Task.Delay(DebounceDelay, _customers!.Clock, ct).ConfigureAwait(true);
            }

            await RunSearchAsync(query, ct).ConfigureAwait(true);
        }
        catch (OperationCanceledException)
        {
            // A newer query superseded this one.
        }
    }

    /// <summary>Enter, or the search key: search now, without waiting for the pause.</summary>
    [RelayCommand]
    public Task SearchNowAsync()
    {
        return _customers is not { IsOnline: true }
            ? Task.CompletedTask
            : RunSearchAsync(SearchText, CancellationToken.None);
    }

    private async Task RunSearchAsync(string query, CancellationToken ct)
    {
        IsSearching = true;
        try
        {
            var found = await _customers!.Directory.SearchAsync(query, ct).ConfigureAwait(true);
            // A response can arrive after the query changed, even when the token was not
            // cancelled, as with SearchNowAsync and CancellationToken.None; comparing against the
            // current SearchText drops stale answers so they never replace newer results.
            if (ct.IsCancellationRequested || !string.Equals(query, SearchText, StringComparison.Ordinal))
            {
                return;   // superseded by a newer query
            }

            Results.Clear();
            foreach (var result in found)
            {
                Results.Add(new CustomerResultViewModel(result, Pick));
            }

            SearchMessage = Results.Count == 0
                ? "No hay fichas con «" + query.Trim() + "». Escribe los datos: se guardará como cliente nuevo."
                : null;
        }
        catch (PosApiException exception)
        {
            SearchMessage = exception.IsUncertain
                ? "Sin respuesta del servidor: escribe los datos a mano."
                : "No se pudo buscar: " + exception.Message;
        }
        finally
        {
            IsSearching = false;
        }
    }

    /// <summary>
    /// Fills the fiscal fields with the chosen ficha and links the ticket
    /// to it. The shop's record wins over what was typed.
    /// </summary>
    public void Pick(CustomerResultViewModel row)
    {
        ArgumentNullException.ThrowIfNull(row);

        var picked = TicketCustomer.From(row.Result);
        var recipient = picked.ToRecipientInput();
        if (recipient is not null)
        {
            Fill(recipient);
        }
        else if (string.IsNullOrWhiteSpace(Name))
        {
            Name = picked.Name ?? string.Empty;
        }

        // Linked is set after the fields are filled, so SaveAction is recomputed against the
        // ficha's own data; when they match, it resolves to None.
        Linked = picked;
        SaveAsCustomer = true;
        Results.Clear();
        SearchText = string.Empty;
        SearchMessage = null;

        ClearErrors();
        IsSearchActive = false;
        var issues = Input.Validate();
        // Focus goes to the first field the ficha leaves invalid, so the cashier can finish that
        // field straight away; a complete ficha returns focus to the NIF.
        ActiveField = issues.Count > 0 ? issues[0].Field : RecipientField.Nif;
    }

    /// <summary>Fills the fiscal fields with <paramref name="recipient"/>.</summary>
    private void Fill(RecipientInput recipient)
    {
        // Null fields become empty strings, because the form properties and KeyAsync assume the
        // values are never null. Country is never null: RecipientInput defaults it to España.
        Nif = recipient.Nif ?? string.Empty;
        Name = recipient.Name ?? string.Empty;
        Address = recipient.Address ?? string.Empty;
        PostalCode = recipient.PostalCode ?? string.Empty;
        City = recipient.City ?? string.Empty;
        Country = recipient.Country;
    }

    /// <summary>The × next to the ficha: back to manual entry.</summary>
    [RelayCommand]
    private void Unlink()
    {
        Linked = null;
        // Unlinking switches saving back on, so the sheet that was typed is offered as a new
        // customer.
        SaveAsCustomer = true;   // from here on this sheet becomes a customer
    }

    /// <summary>Switch for "Guardar como cliente" (code-behind and tests).</summary>
    [RelayCommand]
    private void ToggleSave()
    {
        SaveAsCustomer = !SaveAsCustomer;
    }

    // ---- Form -------

    /// <summary>Key pressed on the on-screen keyboard: goes to the search box when it is active, else to the active field.</summary>
    [RelayCommand]
    private async Task KeyAsync(string? key)
    {
        if (IsSearchActive)
        {
            switch (key)
            {
                case null or "":
                    return;
                case "enter":
                    await SearchNowAsync().ConfigureAwait(true);
                    return;
                case "back":
                    // Backspace on an empty string leaves it unchanged instead of throwing on the
                    // range.
                    SearchText = SearchText.Length == 0 ? SearchText : SearchText[..^1];
                    return;
                case "clear":
                    SearchText = string.Empty;
                    return;
                case "space":
                    SearchText += " ";
                    return;
                default:
                    SearchText += key;
                    return;
            }
        }
        // Any field outside the listed cases is treated as Country, in both the read here and the
        // write below.
        var value = ActiveField switch
        {
            RecipientField.Nif => Nif,
            RecipientField.Name => Name,
            RecipientField.Address => Address,
            RecipientField.PostalCode => PostalCode,
            RecipientField.City => City,
            _ => Country
        };

        switch (key)
        {
            case null or "":
                return;
            case "back":
                value = value.Length == 0 ? value : value[..^1];
                break;
            case "clear":
                value = string.Empty;
                break;
            case "space":
                value += " ";
                break;
            case "enter":
                // Enter moves to the next field in form order and stays on Country at the end; it
                // never confirms the dialog.
                ActiveField = ActiveField switch
                {
                    RecipientField.Nif => RecipientField.Name,
                    RecipientField.Name => RecipientField.Address,
                    RecipientField.Address => RecipientField.PostalCode,
                    RecipientField.PostalCode => RecipientField.City,
                    RecipientField.City => RecipientField.Country,
                    _ => RecipientField.Country
                };
                return;
            default:
                value += key;
                break;
        }

        switch (ActiveField)
        {
            case RecipientField.Nif:
                Nif = value;
                break;
            case RecipientField.Name:
                Name = value;
                break;
            case RecipientField.Address:
                Address = value;
                break;
            case RecipientField.PostalCode:
                PostalCode = value;
                break;
            case RecipientField.City:
                City = value;
                break;
            default:
                Country = value;
                break;
        }
    }

    /// <summary>Hide or show the built-in keyboard.</summary>
    [RelayCommand]
    private void ToggleKeyboard()
    {
        ShowKeyboard = !ShowKeyboard;
    }

    private void ClearErrors()
    {
        NifError = null;
        NameError = null;
        AddressError = null;
        PlaceError = null;
    }

    private bool CanConfirm() => !IsSaving;

    [RelayCommand(CanExecute = nameof(CanConfirm))]
    private async Task ConfirmAsync()
    {
        var entered = Input;
        var issues = entered.Validate();

        // Only the first issue per field is shown, and postcode, city and country share the single
        // PlaceError slot.
        NifError = issues.FirstOrDefault(i => i.Field == RecipientField.Nif)?.Message;
        NameError = issues.FirstOrDefault(i => i.Field == RecipientField.Name)?.Message;
        AddressError = issues.FirstOrDefault(i => i.Field == RecipientField.Address)?.Message;
        PlaceError = issues.FirstOrDefault(i => i.Field is RecipientField.PostalCode or RecipientField.City or RecipientField.Country)?.Message;

        if (issues.Count > 0)
        {
            // Focus jumps to the first issue in the order Validate returns them.
            ActiveField = issues[0].Field;
            return;
        }

        var recipient = entered.ToRecipient();

        var action = SaveAction;

        // Creating over a ficha of another NIF leaves that ficha untouched.
        SavedCustomer = action == CustomerSaveAction.CreateNew ? null : Linked;
        SaveWarning = null;
        SavedExisting = false;

        // Saving is skipped when there is no directory, when the cashier unticked the option, or
        // when the sheet already matches the ficha; in every case the code still reaches Close.
        if (_customers is { } customersForSave && SaveAsCustomer && action != CustomerSaveAction.None)
        {
            // Saving the ficha never holds back the invoice.
            if (!customersForSave.IsOnline)
            {
                SaveWarning = "Sin conexión: la factura sale con estos datos, pero la ficha del cliente no se ha guardado.";
            }
            else
            {
                // IsSaving disables the confirm command through OnIsSavingChanged, so a second tap
                // cannot start a second save while this one runs; the finally re-enables it even
                // if the save throws.
                IsSaving = true;
                try
                {
                    await SaveCustomerAsync(customersForSave, recipient, action).ConfigureAwait(true);
                }
                finally
                {
                    IsSaving = false;
                }
            }
        }

        // Close runs after every branch, including an offline directory, a rejected save or a
        // timed-out save, because SaveCustomerAsync catches both failure kinds and never rethrows
        // them.
        Close(recipient);   // the invoice goes out either way
    }

    /// <summary>
    /// Stores the customer in the directory, bounded by <see cref="SaveTimeout"/>.
    /// On success <see cref="SavedCustomer"/> holds the stored ficha; a failure
    /// only sets <see cref="SaveWarning"/>, and the invoice goes out either way.
    /// </summary>
    private async Task SaveCustomerAsync(InvoiceCustomerOptions customers, InvoiceRecipient recipient, CustomerSaveAction action)
    {
        // One token source bounds the whole sequence, which may include an update, a create and a
        // follow-up update, so the total wait never exceeds SaveTimeout.
        using var timeout = new CancellationTokenSource(SaveTimeout);
        try
        {
            // The linked ficha gets the sheet's fiscal data.
            if (action == CustomerSaveAction.Complete)
            {
                var linked = Linked?.CustomerId;
                if (linked is not null)
                {
                    try
                    {
                        var updated = await CompleteAsync(customers, linked, recipient, timeout.Token).ConfigureAwait(true);
                        SavedCustomer = TicketCustomer.From(updated.Customer);
                        return;
                    }
                    catch (PosApiException exception) when (exception.RejectionReason == "NIF_MISMATCH")
                    {
                        // The ficha holds another NIF: open a new one instead.
                        action = CustomerSaveAction.CreateNew;
                    }
                }
            }

            // A new ficha for another NIF does not take the ticket
            // customer's name, phone and email.
            var ticketCustomer = action == CustomerSaveAction.CreateNew ? null : customers.Customer;
            var request = new CreateCustomerRequest
            {
                TpvUserId = customers.TpvUserId,
                ClientRequestId = _clientRequestId,
                Name = string.IsNullOrWhiteSpace(ticketCustomer?.Name) ? recipient.Name : ticketCustomer.Name.Trim(),
                Phone = InvoiceRecipientDialogViewModel.Clean(ticketCustomer?.Phone),
                Email = InvoiceRecipientDialogViewModel.Clean(ticketCustomer?.Email),
                FiscalName = recipient.Name,
                FiscalNif = recipient.Nif,
                FiscalAddress = recipient.Address
            };
            var response = await customers.Directory.CreateAsync(request, timeout.Token).ConfigureAwait(true);
            // The null-forgiving operator here relies on the directory always returning a customer
            // for a successful create.
            var customer = response.Customer!;

            SavedExisting = response.Existing;

            // An existing ficha without a NIF gets the sheet's fiscal data,
            // under the same timeout.
            if (response.Existing && string.IsNullOrWhiteSpace(customer.FiscalNif))
            {
                customer = (await CompleteAsync(customers, customer.Id, recipient, timeout.Token).ConfigureAwait(true)).Customer!;
            }

            SavedCustomer = TicketCustomer.From(customer);
            return;
        }
        catch (PosApiException exception)
        {
            SaveWarning = "La factura sale con estos datos, pero la ficha del cliente no se ha guardado: " + CustomerErrorText(exception);
            return;
        }
        catch (OperationCanceledException)
        {
            SaveWarning = "El servidor no respondió a tiempo: la factura sale con estos datos, pero la ficha del cliente no se ha guardado.";
            return;
        }
    }

    /// <summary>Completes a ficha's fiscal data from the sheet; under the <see cref="SaveTimeout"/> bound.</summary>
    private static Task<UpdateCustomerResponse> CompleteAsync(
        InvoiceCustomerOptions customers, string customerId, InvoiceRecipient recipient, CancellationToken ct)
    {
        return customers.Directory.UpdateAsync(customerId, new UpdateCustomerRequest
        {
            TpvUserId = customers.TpvUserId,
            FiscalNif = recipient.Nif,
            FiscalName = recipient.Name,
            FiscalAddress = recipient.Address
        }, ct);
    }

    private static string CustomerErrorText(PosApiException exception)
    {
        return exception.RejectionReason switch
        {
            "NIF_MISMATCH" => "la ficha tiene otro NIF.",
            "NIF_IN_USE" => "ese NIF ya es de otra ficha.",
            _ when exception.IsUncertain => "sin respuesta del servidor.",
            _ => exception.Message
        };
    }

    // ---- Helpers -------

    private static string? Clean(string? value)
    {
        // Blank values are sent as null rather than as whitespace.
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }

    /// <summary>The ficha's canonical NIF; unparseable identifiers compare plainly.</summary>
    private static bool SameNif(string? stored, string nif)
    {
        var validated = TaxIdValidator.Validate(stored);
        // The stored NIF is canonicalised the same way as the one on screen, so a valid stored id
        // compares by its validated form and anything else compares trimmed and in upper case.
        return string.Equals(validated.IsValid ? validated.Value! : (stored ?? string.Empty).Trim().ToUpperInvariant(), nif, StringComparison.Ordinal);
    }

    partial void OnSearchTextChanged(string value)
    {
        // A new keystroke cancels any pending or running search before anything else, so an older
        // query can never overwrite the results of a newer one; the token source is disposed here
        // because nothing else keeps it.
        _searchCts?.Cancel();
        _searchCts?.Dispose();
        _searchCts = null;

        if (_customers is not { IsOnline: true })
        {
            return;
        }

        // Fewer than two non-blank characters clears the results instead of searching; for example
        // "a" or " b " shows the hint, while "ab" starts the debounced search.
        if (value.Trim().Length < 2)
        {
            Results.Clear();
            SearchMessage = "Busca la ficha por nombre, teléfono, email o NIF (2 letras como mínimo).";
            return;
        }

        _searchCts = new CancellationTokenSource();
        // The task is not awaited: DebouncedSearchAsync swallows its own cancellation and
        // RunSearchAsync turns directory failures into SearchMessage, so the result is reported
        // through the status line.
        _ = DebouncedSearchAsync(value, _searchCts.Token);   // outcome goes to the status line
    }

    partial void OnIsSavingChanged(bool value) => ConfirmCommand.NotifyCanExecuteChanged();

    partial void OnActiveFieldChanged(RecipientField value)
    {
        // Choosing a form field takes the keyboard away from the search box, so keys go to that
        // field.
        IsSearchActive = false;
    }
}

/// <summary>Qué se hace con la ficha del cliente al confirmar los datos fiscales.</summary>
public enum CustomerSaveAction
{
    None,
    Create,
    Complete,
    CreateNew,
}
