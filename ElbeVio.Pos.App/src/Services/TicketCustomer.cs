namespace ElbeVio.Pos.App.Services;

using System.Diagnostics.CodeAnalysis;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Invoicing;

/// <summary>
/// Datos del cliente que el cajero tiene ahora mismo en la mano: o viene de
/// buscar uno existente, o se ha escrito a mano mientras se atendía la barra.
/// <para>
/// Es la <b>frontera de la UI</b> hacia los dos artefactos de cliente de la API:
/// <see cref="CustomerSearchResult"/> y <see cref="AccountCustomerInput"/>.
/// </para>
/// </summary>
public sealed record TicketCustomer
{
    /// <summary>Id del cliente dado de alta en el servidor, o <c>null</c> si es
    /// un dato escrito a mano para esta cuenta.</summary>
    public string? CustomerId { get; init; }

    /// <summary>Nombre corto (lo que sale en el "A nombre de:"). Puede quedar
    /// vacío si solo se tiene el NIF fiscal.</summary>
    public string? Name { get; init; }

    /// <summary>Teléfono de contacto.</summary>
    public string? Phone { get; init; }

    /// <summary>Email de contacto.</summary>
    public string? Email { get; init; }

    /// <summary>
    /// Denominación fiscal — la que ha de aparecer en una factura con identidad.
    /// Puede no existir: entonces se usa el nombre corto.
    /// </summary>
    public string? FiscalName { get; init; }

    /// <summary>NIF/CIF fiscal. <c>null</c> significa que no hay identidad fiscal.</summary>
    public string? FiscalNif { get; init; }

    /// <summary>Dirección fiscal.</summary>
    public string? FiscalAddress { get; init; }

    /// <summary><c>true</c> si no hay ningún dato: no es un cliente, es una cuenta anónima.</summary>
    public bool IsEmpty => string.IsNullOrWhiteSpace(Name)
        && string.IsNullOrWhiteSpace(Phone)
        && string.IsNullOrWhiteSpace(Email)
        && CustomerId is null;

    /// <summary><c>true</c> si hay identidad fiscal completa para emitir una factura.</summary>
    public bool HasFiscal => !string.IsNullOrWhiteSpace(FiscalNif);

    /// <summary>
    /// Lo que sale en la tira de cliente que no es fiscal: el nombre y el
    /// teléfono, o el email si no hay nada más.
    /// </summary>
    public string Summary
    {
        // Summary ignores the fiscal fields: a customer with only a NIF and fiscal name yields an
        // empty string here.
        get
        {
            // Name and phone are joined untrimmed; blank parts are dropped, so "Ana" with no phone
            // gives "Ana" with no separator.
            var contact = string.Join(" · ", new[] { Name, Phone }
                .Where(static t => !string.IsNullOrWhiteSpace(t)));

            // Email is only a fallback, so it never appears alongside a name or phone, and a
            // missing email gives an empty string, never null.
            return contact.Length > 0 ? contact : Email?.Trim() ?? string.Empty;
        }
    }

    /// <summary>
    /// El destinatario fiscal tal como se aceptará más tarde en la factura,
    /// o <c>null</c> si no hay NIF fiscal que mostrar.
    /// </summary>
    public RecipientInput? ToRecipientInput()
        => HasFiscal
            ? RecipientInput.FromOneLine(
                FiscalNif,
                string.IsNullOrWhiteSpace(FiscalName) ? Name : FiscalName,
                FiscalAddress)
            : null;

    /// <summary>
    /// El destinatario que debe precargarse en el checkout: identidad fiscal
    /// completa cuando exista (NIF) o, si no, al menos el nombre.
    /// </summary>
    public RecipientInput? ToRecipientPreset()
        => ToRecipientInput() is { } fiscal
            ? fiscal
            : string.IsNullOrWhiteSpace(Name)
                ? null
                : new RecipientInput { Name = Name.Trim() };

    /// <summary>
    /// Crea un <c>TicketCustomer</c> desde un resultado de búsqueda. La cuenta
    /// queda ligada a ese cliente.
    /// </summary>
    /// <param name="result">Lo que devolvió <c>ICustomersClient.SearchAsync</c>.</param>
    /// <returns>Los mismos datos más el cliente ya conocido.</returns>
    public static TicketCustomer From(CustomerSearchResult result)
    {
        // A null result throws here instead of producing an empty customer.
        ArgumentNullException.ThrowIfNull(result);

        // When the search result has no short name, the fiscal name fills it, so the strip and the
        // name-only recipient preset still show something.
        return new TicketCustomer
        {
            CustomerId = result.Id,
            Name = string.IsNullOrWhiteSpace(result.Name) ? result.FiscalName : result.Name,
            Phone = result.Phone,
            Email = result.Email,
            FiscalName = result.FiscalName,
            FiscalNif = result.FiscalNif,
            FiscalAddress = result.FiscalAddress,
        };
    }

    /// <summary>
    /// El cliente que ya tiene una cuenta abierta, para que al reabrirla no se
    /// pierda de nuevo el hilo al cobrar.
    /// </summary>
    /// <param name="account">La cuenta leída del servidor.</param>
    /// <returns>Los datos del cliente o <c>null</c> si la cuenta no trae ninguno.</returns>
    public static TicketCustomer? From(OpenOrder account)
    {
        // A null account throws; an account with no customer data is handled below by returning
        // null.
        ArgumentNullException.ThrowIfNull(account);

        // An open order carries no fiscal fields, so a customer rebuilt from it never has
        // HasFiscal set and gives no fiscal recipient.
        var customer = new TicketCustomer
        {
            CustomerId = account.CustomerId,
            Name = account.CustomerName,
            Phone = account.CustomerPhone,
            Email = account.CustomerEmail,
        };

        // IsEmpty counts only the id, name, phone and email, which are exactly the fields copied
        // above; an all-blank account reopens as anonymous.
        return customer.IsEmpty ? null : customer;
    }

    /// <summary>
    /// Convierte los datos al cuerpo que pide el contrato al registrar una
    /// cuenta. Los campos vacíos o con solo espacios se mandan como <c>null</c>.
    /// </summary>
    /// <returns>Los datos del cliente en el formato del contrato.</returns>
    public AccountCustomerInput ToAccountInput() => new()
    {
        CustomerId = CustomerId,
        Name = Clean(Name),
        Phone = Clean(Phone),
        Email = Clean(Email),
    };

    /// <summary>
    /// Deja en blanco los campos con solo espacios y le quita los espacios de
    /// alrededor al resto, para no guardar basura en la base.
    /// </summary>
    /// <param name="value">El texto escrito a mano.</param>
    /// <returns><c>null</c> si viene vacío o con solo espacios, recortado si no.</returns>
    private static string? Clean(string? value)
        => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
