using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Sales;
using ElbeVio.Pos.Sync;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>
/// Popup de cliente (L-05): cliente y forma de venta en una pantalla sencilla
/// y grande —pensada para pantalla táctil— sin teclado físico. Hay un teclado
/// propio que escribe en el campo activo y la búsqueda en las fichas se lanza
/// sola mientras se teclea.
///
/// <para><b>Sin conexión</b> no se busca nada (no hay servidor que pregunte)
/// y el cajero escribe nombre y teléfono a mano; la venta sale igual.</para>
/// </summary>
public sealed partial class CustomerDialogViewModel : DialogViewModel<CustomerDialogResult>
{
    private readonly ICustomerDirectory _directory;
    private readonly TimeProvider _clock;
    private CancellationTokenSource? _searchCts;

    /// <summary>Cliente vinculado a la ficha del servidor, si lo hay.</summary>
    private TicketCustomer? _linked;

    /// <summary>Longitud máxima del email admitida.</summary>
    public const int MaxEmail = 200;

    /// <summary>Exige código postal y población en el domicilio.</summary>
    public bool RequirePostalCode { get; init; } = true;

    // --- La búsqueda ------------------------------------------------------

    /// <summary>
    /// Espera de silencio al teclear antes de buscar.
    ///
    /// <para><c>TimeSpan.Zero</c> busca al teclear. La búsqueda pendiente se
    /// cancela en cuanto llega la siguiente letra.</para>
    /// </summary>
    public TimeSpan DebounceDelay { get; set; } = TimeSpan.FromMilliseconds(300);

    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsDelivery))]
    public partial SaleOrderType OrderType { get; private set; }

    [ObservableProperty] private string _searchText = string.Empty;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasSearchMessage))]
    public partial string? SearchMessage { get; private set; }
    [ObservableProperty] public partial bool IsSearching { get; private set; }

    /// <summary>Fichas encontradas en la búsqueda.</summary>
    public ObservableCollection<CustomerResultViewModel> Results { get; } = new();

    /// <summary>Si hay un mensaje de búsqueda que mostrar.</summary>
    public bool HasSearchMessage => !string.IsNullOrWhiteSpace(SearchMessage);

    /// <summary>La ficha con la que se ha rellenado el cliente, si se ha
    /// elegido uno. Sin eso es un cliente escrito a mano.</summary>
    public string? LinkedText => _linked is null
        ? null
        : "Ficha del cliente vinculada" + (_linked.HasFiscal
            ? " · NIF " + _linked.FiscalNif + " (se usará en la factura)"
            : string.Empty);

    /// <summary>Si hay una ficha vinculada.</summary>
    public bool IsLinked => _linked is not null;

    /// <summary>Título del popup.</summary>
    public override string Title { get; }

    /// <summary>Subtítulo del popup.</summary>
    public string? Subtitle { get; }

    /// <summary>Si hay subtítulo que mostrar.</summary>
    public bool HasSubtitle => !string.IsNullOrWhiteSpace(Subtitle);

    /// <summary>El popup se dibuja ancho; da cabida al cliente y, al lado,
    /// al teclado y las opciones.</summary>
    public override double PanelWidth => 880;

    // --- Los datos del cliente --------------------------------------------

    [ObservableProperty] private string _name;
    [ObservableProperty] private string _phone;

    /// <summary>Correo electrónico. Es opcional y se valida a ojo, sin lanzar
    /// nada: basta con un arroba y no admite espacios.</summary>
    [ObservableProperty] private string _email;

    // --- El domicilio -----------------------------------------------------

    [ObservableProperty] private string _address;
    [ObservableProperty] private string _postalCode;
    [ObservableProperty] private string _city;
    [ObservableProperty] private string _province;
    [ObservableProperty] private string _deliveryNotes;

    /// <summary>
    /// Campo del teclado que recibe las pulsaciones. Empieza en la búsqueda
    /// con conexión y en <see cref="CustomerField.Name"/> sin ella.
    /// </summary>
    [ObservableProperty] private CustomerField _activeField;

    /// <summary>Si está a la vista el teclado en pantalla.</summary>
    [ObservableProperty] private bool _showKeyboard = true;

    // --- Errores ----------------------------------------------------------

    [ObservableProperty, NotifyPropertyChangedFor(nameof(ContactError))]
    public partial string? NameError { get; private set; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(ContactError))]
    public partial string? PhoneError { get; private set; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(ContactError))]
    public partial string? EmailError { get; private set; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(DeliveryError))]
    public partial string? AddressError { get; private set; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(DeliveryError))]
    public partial string? PlaceError { get; private set; }

    /// <summary>
    /// Joins non-blank messages with one space. For example, a null name error, "X" for the phone
    /// and "Y" for the email give "X Y", and all-null gives null.
    /// </summary>
    public string? ContactError => Join(Join(NameError, PhoneError), EmailError);
    public string? DeliveryError => Join(AddressError, PlaceError);

    private static string? Join(string? a, string? b)
    {
        string text = string.Join(" ", new[] { a, b }
            .Where(t => !string.IsNullOrWhiteSpace(t)));
        // An empty join is returned as null so that the bound error text is hidden rather than
        // shown blank.
        return text.Length == 0 ? null : text;
    }

    public CustomerDialogViewModel(
        ICustomerDirectory directory, bool isOnline, TimeProvider clock,
        TicketCustomer? initial, SaleOrderType orderType, DeliveryDetails? delivery,
        bool canChangeType, string? title = null, string? subtitle = null)
    {
        _directory = directory;
        _clock = clock;
        IsOnline = isOnline;
        CanChangeType = canChangeType;
        Title = title ?? "Cliente";
        Subtitle = subtitle;
        // Only a customer with a CustomerId counts as linked. A hand-typed initial customer fills
        // the fields but stays unlinked.
        _linked = initial?.CustomerId is null ? null : initial;

        Name = initial?.Name ?? string.Empty;
        Phone = initial?.Phone ?? string.Empty;
        Email = initial?.Email ?? string.Empty;
        Address = delivery?.Address ?? string.Empty;
        PostalCode = delivery?.PostalCode ?? string.Empty;
        City = delivery?.City ?? string.Empty;
        Province = delivery?.Province ?? string.Empty;
        DeliveryNotes = delivery?.Notes ?? string.Empty;
        // Either an initial customer or delivery details counts, even when their fields are empty.
        HadCustomer = initial is not null || delivery is not null;

        OrderTypes = new[]
        {
            new OrderTypeOptionViewModel(SaleOrderType.Counter, "Mostrador", SetOrderType),
            new OrderTypeOptionViewModel(SaleOrderType.Takeaway, "Para llevar", SetOrderType),
            new OrderTypeOptionViewModel(SaleOrderType.Delivery, "A domicilio", SetOrderType),
        };

        SetOrderType(orderType);

        // When offline, typing starts in Name, because the search field does nothing without a
        // connection.
        ActiveField = isOnline ? CustomerField.Search : CustomerField.Name;
        SearchMessage = isOnline
            ? "Busca por nombre, teléfono, email o NIF (2 letras como mínimo)."
            : "Sin conexión: no se puede buscar en las fichas. Escribe el nombre y el teléfono a mano.";
    }

    /// <summary>Sin conexión no hay búsqueda ninguna: el cliente se escribe
    /// a mano y la venta sale igual.</summary>
    public bool IsOnline { get; }

    /// <summary>Si se puede cambiar la forma de venta una vez elegida.</summary>
    public bool CanChangeType { get; }

    /// <summary>Si ya había cliente o domicilio al abrir el popup.</summary>
    public bool HadCustomer { get; }

    /// <summary>Las tres formas de venta que se pueden elegir.</summary>
    public IReadOnlyList<OrderTypeOptionViewModel> OrderTypes { get; }

    /// <summary>Si es a domicilio, que es lo que pide los datos de
    /// reparto.</summary>
    public bool IsDelivery => OrderType == SaleOrderType.Delivery;

    /// <summary>Cambia la forma de venta; la venta en mesa pasa a
    /// mostrador.</summary>
    public void SetOrderType(SaleOrderType type)
    {
        // The lock applies only once some option is selected. The constructor's call always goes
        // through because no option is selected yet.
        if (!CanChangeType && OrderTypes.Any(o => o.IsSelected))
        {
            return;
        }

        // Table is never kept. It becomes Counter, and the options are reselected to match.
        OrderType = type == SaleOrderType.Table ? SaleOrderType.Counter : type;
        foreach (OrderTypeOptionViewModel option in OrderTypes)
        {
            option.IsSelected = option.Type == OrderType;
        }

        ClearErrors();
    }

    /// <summary>
    /// Deja que el cajero termine la palabra y busca al quedarse quieto
    /// durante <see cref="DebounceDelay"/>. Cada letra anula la búsqueda
    /// pendiente.
    /// </summary>
    private async Task DebouncedSearchAsync(string query, CancellationToken ct)
    {
        try
        {
            if (DebounceDelay > TimeSpan.Zero)
            {
                // The wait runs on _clock, so a substitute TimeProvider controls the debounce. A
                // zero or negative delay skips the wait and searches immediately.
                await Task.Delay(DebounceDelay, _clock, ct).ConfigureAwait(true);
            }

            // ConfigureAwait(true) keeps the continuation on the captured context, where Results
            // and the bound properties are updated.
            await RunSearchAsync(query, ct).ConfigureAwait(true);
        }
        catch (OperationCanceledException)
        {
            // Ha vuelto a escribir antes de que llegara la búsqueda.
        }
    }

    [RelayCommand]
    public async Task SearchNowAsync()
    {
        if (!IsOnline)
        {
            return;
        }

        // There is no minimum length here and the token is never cancelled, but the SearchText
        // check in RunSearchAsync still discards the result if the text changed meanwhile.
        await RunSearchAsync(SearchText, CancellationToken.None).ConfigureAwait(true);
    }

    private async Task RunSearchAsync(string query, CancellationToken ct)
    {
        IsSearching = true;
        try
        {
            IReadOnlyList<CustomerSearchResult> results = await _directory
                .SearchAsync(query, ct).ConfigureAwait(true);

            // El cajero ha seguido escribiendo: lo que llega es de antes.
            if (ct.IsCancellationRequested
                || !string.Equals(query, SearchText, StringComparison.Ordinal))
            {
                return;
            }

            Results.Clear();
            foreach (CustomerSearchResult result in results)
            {
                Results.Add(new CustomerResultViewModel(result, Pick));
            }

            SearchMessage = Results.Count == 0
                ? $"No hay clientes con «{query.Trim()}». Escribe los datos a mano."
                : null;
        }
        catch (PosApiException error)
        {
            SearchMessage = error.IsUncertain
                ? "Sin respuesta del servidor: escribe el nombre y el teléfono a mano."
                : $"No se pudo buscar: {error.Message}";
        }
        finally
        {
            IsSearching = false;
        }
    }

    public void Pick(CustomerResultViewModel row)
    {
        ArgumentNullException.ThrowIfNull(row);

        _linked = TicketCustomer.From(row.Result);
        Name = _linked.Name ?? string.Empty;
        Phone = _linked.Phone ?? string.Empty;
        Email = _linked.Email ?? string.Empty;
        Results.Clear();
        // Clearing SearchText runs OnSearchTextChanged, which cancels any pending search and, when
        // online, sets the two-letter prompt. The next line then clears that prompt, so this order
        // matters.
        SearchText = string.Empty;
        SearchMessage = null;

        // A domicilio queda por escribir la dirección; si no, se vuelve al
        // nombre.
        ActiveField = IsDelivery ? CustomerField.Address : CustomerField.Name;
        ClearErrors();

        // LinkedText and IsLinked are computed from _linked, which is a plain field, so they have
        // to be notified by hand.
        OnPropertyChanged(nameof(LinkedText));
        OnPropertyChanged(nameof(IsLinked));
    }

    [RelayCommand]
    private void Unlink()
    {
        _linked = null;
        OnPropertyChanged(nameof(LinkedText));
        OnPropertyChanged(nameof(IsLinked));
    }

    // --- El teclado virtual -----------------------------------------------

    /// <summary>
    /// Pulsaciones del teclado. <c>back</c>, <c>clear</c>, <c>space</c> y
    /// <c>enter</c> son órdenes; el resto son caracteres que se añaden al
    /// campo activo. «Enter» en la búsqueda busca en el acto; en cualquier
    /// otro campo pasa al siguiente.
    /// </summary>
    [RelayCommand]
    private async Task KeyAsync(string? key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return;
        }

        if (key == "enter")
        {
            if (ActiveField == CustomerField.Search)
            {
                await SearchNowAsync().ConfigureAwait(true);
            }
            else
            {
                ActiveField = NextField(ActiveField);
            }

            return;
        }

        string text = Get(ActiveField);
        text = key switch
        {
            "back" => text.Length == 0 ? text : text[..^1],
            "clear" => string.Empty,
            "space" => text + " ",
            _ => text + key,
        };
        Set(ActiveField, text);
    }

    /// <summary>
    /// Notes is the last field, and enter there stays on Notes. Outside delivery, Email skips the
    /// address fields.
    /// </summary>
    private CustomerField NextField(CustomerField field) => field switch
    {
        CustomerField.Search => CustomerField.Name,
        CustomerField.Name => CustomerField.Phone,
        CustomerField.Phone => CustomerField.Email,
        CustomerField.Email => IsDelivery ? CustomerField.Address : CustomerField.Notes,
        CustomerField.Address => CustomerField.PostalCode,
        CustomerField.PostalCode => CustomerField.City,
        CustomerField.City => CustomerField.Province,
        CustomerField.Province => CustomerField.Notes,
        _ => CustomerField.Notes,
    };

    private string Get(CustomerField field) => field switch
    {
        CustomerField.Search => SearchText,
        CustomerField.Name => Name,
        CustomerField.Phone => Phone,
        CustomerField.Email => Email,
        CustomerField.Address => Address,
        CustomerField.PostalCode => PostalCode,
        CustomerField.City => City,
        CustomerField.Province => Province,
        _ => DeliveryNotes,
    };

    private void Set(CustomerField field, string text)
    {
        switch (field)
        {
            case CustomerField.Search:
                SearchText = text;
                break;
            case CustomerField.Name:
                Name = text;
                break;
            case CustomerField.Phone:
                Phone = text;
                break;
            case CustomerField.Email:
                Email = text;
                break;
            case CustomerField.Address:
                Address = text;
                break;
            case CustomerField.PostalCode:
                PostalCode = text;
                break;
            case CustomerField.City:
                City = text;
                break;
            case CustomerField.Province:
                Province = text;
                break;
            default:
                DeliveryNotes = text;
                break;
        }
    }

    [RelayCommand]
    private void ToggleKeyboard()
    {
        ShowKeyboard = !ShowKeyboard;
    }

    private void ClearErrors()
    {
        NameError = null;
        PhoneError = null;
        EmailError = null;
        AddressError = null;
        PlaceError = null;
    }

    /// <summary>El domicilio tal y como queda para el resultado. Nulo si no
    /// es a domicilio.</summary>
    public DeliveryDetails? Delivery => IsDelivery
        ? new DeliveryDetails
        {
            Address = Address,
            PostalCode = PostalCode,
            City = City,
            Province = Province,
            Notes = DeliveryNotes,
        }
        : null;

    [RelayCommand]
    private void Confirm()
    {
        ClearErrors();

        // The name length is checked before delivery validation, for every sale type. A longer
        // name stops here without checking anything else.
        if (Name.Trim().Length > 120)
        {
            NameError = "El nombre admite 120 caracteres como mucho.";
            return;
        }

        if (IsDelivery)
        {
            List<DeliveryIssue> issues = DeliveryDetails
                .Validate(Name, Phone, Delivery)
                .Where(i => RequirePostalCode || i.Field is not (DeliveryField.PostalCode or DeliveryField.Place))
                .ToList();
            NameError = issues.FirstOrDefault(i => i.Field == DeliveryField.Name)?.Message;
            PhoneError = issues.FirstOrDefault(i => i.Field == DeliveryField.Phone)?.Message;
            AddressError = issues.FirstOrDefault(i => i.Field == DeliveryField.Address)?.Message;
            PlaceError = issues.FirstOrDefault(i => i.Field is DeliveryField.PostalCode or DeliveryField.Place)?.Message;

            if (issues.Count > 0)
            {
                // Al primer error, el cajero ya sabe por dónde mirar.
                ActiveField = issues[0].Field switch
                {
                    DeliveryField.Name => CustomerField.Name,
                    DeliveryField.Phone => CustomerField.Phone,
                    DeliveryField.Address => CustomerField.Address,
                    DeliveryField.PostalCode => CustomerField.PostalCode,
                    _ => CustomerField.City,
                };
                return;
            }
        }
        else if (Phone.Trim().Length > 40)
        {
            PhoneError = "El teléfono no parece válido.";
            return;
        }

        string email = Email.Trim();
        // Email is optional: an empty value passes. Otherwise it must be at most MaxEmail
        // characters after trimming, contain '@' and have no spaces, so "a@b" passes and "a b@c"
        // fails.
        if (email.Length > MaxEmail
            || (email.Length > 0 && (!email.Contains('@') || email.Contains(' '))))
        {
            EmailError = "El email no parece válido.";
            ActiveField = CustomerField.Email;
            return;
        }

        // The `with` starts from the linked record when there is one, so its CustomerId and fiscal
        // data carry through while name, phone and email take the values as edited here. A
        // hand-typed customer starts from a new TicketCustomer.
        TicketCustomer? customer = (_linked ?? new TicketCustomer()) with
        {
            Name = Clean(Name),
            Phone = Clean(Phone),
            Email = Clean(Email),
        };

        // A customer whose fields are all blank after trimming is returned as null, so an
        // untouched dialog does not attach an empty customer to the sale.
        Close(new CustomerDialogResult(customer.IsEmpty ? null : customer, OrderType, Delivery));
    }

    [RelayCommand]
    private void RemoveCustomer()
    {
        // Quitar el cliente conserva la forma de venta, salvo a domicilio
        // cuando se puede cambiar: entonces vuelve a mostrador.
        Close(new CustomerDialogResult(
            null,
            OrderType == SaleOrderType.Delivery && CanChangeType
                ? SaleOrderType.Counter
                : OrderType,
            null));
    }

    private static string? Clean(string value)
    {
        // Blank values become null, and other values are trimmed.
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }

    // Al cambiar el texto se cancela la búsqueda en curso y, con dos letras
    // como mínimo, se lanza otra tras la espera de DebounceDelay.
    partial void OnSearchTextChanged(string value)
    {
        // The pending search is cancelled and disposed on every change, including going below two
        // letters. An in-flight debounce therefore never fills Results with text that is no longer
        // there.
        _searchCts?.Cancel();
        _searchCts?.Dispose();
        _searchCts = null;

        if (!IsOnline)
        {
            return;
        }

        if (value.Trim().Length < 2)
        {
            Results.Clear();
            SearchMessage = "Busca por nombre, teléfono, email o NIF (2 letras como mínimo).";
            return;
        }

        _searchCts = new CancellationTokenSource();
        // The task is not awaited. Cancellation is caught inside DebouncedSearchAsync, and
        // PosApiException is caught inside RunSearchAsync.
        _ = DebouncedSearchAsync(value, _searchCts.Token);
    }
}

/// <summary>El campo del diálogo que recibe el teclado.</summary>
public enum CustomerField
{
    Search,
    Name,
    Phone,
    Email,
    Address,
    PostalCode,
    City,
    Province,
    Notes,
}
