using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Threading;
using ElbeVio.Pos.App.Navigation;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Permissions;
using ElbeVio.Pos.Core.Sales;
using ElbeVio.Pos.Sync;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ElbeVio.Pos.App.ViewModels;

public sealed partial class SaleViewModel : ViewModelBase, INavigationAware, ISectionPage
{
    [ObservableProperty]
    public partial bool IsKeyboardOpen { get; set; }

    /// <summary>
    /// Only sellable tiles count: with exactly one, Enter can add it directly; two or more, or
    /// none, give no single result.
    /// </summary>
    public ProductTileViewModel? SingleSearchResult =>
        HasSearch && Products.Count(p => p.IsSellable) == 1
            ? Products.First(p => p.IsSellable)
            : null;

    public string? SearchHint => HasSearch
        ? SingleSearchResult is { } one
            ? "Intro añade «" + one.Name + "»"
            : DisplayText.Count(Products.Count, "resultado", "resultados")
        : null;

    [ObservableProperty]
    public partial bool NoProductsFound { get; private set; }

    /// <summary>
    /// Por qué la cuadrícula está vacía cuando no se ha encontrado nada. Sin esto, «No encontramos
    /// ningún producto» también sale cuando el catálogo no se ha podido leer de la base de datos dañada.
    /// </summary>
    [ObservableProperty]
    public partial string? CatalogProblem { get; private set; }

    /// <summary>
    /// Tipo de comanda de lo que se está cobrando (mostrador, para llevar, a domicilio). Determina la
    /// tarifa para Uber/Glovo/Just Eat y el destino en cocina.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsCounter), nameof(IsTakeaway), nameof(IsDelivery), nameof(DestinationTitle), nameof(HasCustomerCard), nameof(CustomerCardDetail), nameof(CustomerCardWarning))]
    public partial SaleOrderType OrderType { get; set; } = SaleOrderType.Counter;

    public bool IsCounter => OrderType == SaleOrderType.Counter;

    public bool IsTakeaway => OrderType == SaleOrderType.Takeaway;

    /// <summary>
    /// A table overrides the order type here: a ticket on a table is never shown as a delivery,
    /// even if OrderType says Delivery.
    /// </summary>
    public bool IsDelivery => OrderType == SaleOrderType.Delivery && Table is null;

    /// <summary>
    /// Título del destino del pedido: mesa, o el tipo si es un reparto sin mesa. Se usa donde la mesa ya
    /// no cabe —el cobro, el historial— para que «Mostrador» o «A domicilio» no se pierdan.
    /// </summary>
    public string DestinationTitle =>
        Table is { } table
            ? AccountText.TableTitle(table.Name)
            : OrderType switch
            {
                SaleOrderType.Takeaway => "Para llevar",
                SaleOrderType.Delivery => "A domicilio",
                _ => "Mostrador",
            };

    /// <summary>
    /// Cabecera del ticket a la derecha: comensales de la mesa, número de la cuenta, cliente, quién lo
    /// abre y desde cuándo.
    /// </summary>
    public string TicketSubtitle
    {
        get
        {
            var parts = new List<string>();
            if (Table is not null)
            {
                // The account's guest count wins; the local Guests value only shows before the
                // table has an account.
                var guests = Account?.Guests ?? Guests;
                var attendees = AccountText.Guests(guests);
                if (!string.IsNullOrEmpty(attendees))
                {
                    parts.Add(attendees);
                }
            }

            if (Account is { } open)
            {
                parts.Add($"#{open.OrderNumber}");
            }

            if (HasCustomer)
            {
                parts.Add("Cliente: " + CustomerName);
            }

            // The user name appears only before an account exists; once open, the order number and
            // creation time identify it.
            if (Account is null && _session.CurrentUser is { } user)
            {
                parts.Add(user.Name);
            }

            // Exactly one time part is always added last: account creation time, else when this
            // ticket was started, else "ticket nuevo".
            parts.Add(Account is { } account
                ? "desde " + DisplayText.LocalTime(account.CreatedAt, _clock)
                : _startedAt is { } started ? "abierto " + DisplayText.Time(started) : "ticket nuevo");

            return string.Join(" · ", parts);
        }
    }

    /// <summary>
    /// El cliente que ha dictado el teléfono, hasta que el ticket pasa a cuenta y deja de tener calle.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CustomerName), nameof(HasCustomer), nameof(TicketSubtitle), nameof(HasCustomerCard), nameof(CustomerCardTitle), nameof(CustomerCardWarning))]
    public partial TicketCustomer? Customer { get; private set; }

    /// <summary>Dirección de entrega: con un reparto sin cuenta, lo que se capturó al empezarlo.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasCustomerCard), nameof(CustomerCardDetail), nameof(CustomerCardWarning))]
    public partial DeliveryDetails? Delivery { get; private set; }

    public string? CustomerName => DisplayCustomer?.Name;

    public bool HasCustomer => DisplayCustomer is { IsEmpty: false };

    /// <summary>
    /// El cliente que procede mostrar: el de una cuenta abierta si lo hay; si no, el dictado en mostrador.
    /// </summary>
    private TicketCustomer? DisplayCustomer =>
        Account is { } account ? TicketCustomer.From(account) : Customer;

    /// <summary>
    /// The card also shows for an account with a delivery address even when no customer is linked.
    /// </summary>
    public bool HasCustomerCard => HasCustomer || IsDelivery || !string.IsNullOrEmpty(Account?.DeliveryAddress);

    public string CustomerCardTitle =>
        DisplayCustomer is { IsEmpty: false } customer
            ? string.IsNullOrEmpty(customer.Summary) ? "Cliente vinculado" : customer.Summary
            : "Sin datos del cliente";

    public string? CustomerCardDetail
    {
        get
        {
            // With an account, the address and notes come only from the account; blank parts are
            // dropped and null is returned when both are blank.
            if (Account is { } account)
            {
                var parts = new[] { account.DeliveryAddress, account.DeliveryNotes }
                    .Where(text => !string.IsNullOrWhiteSpace(text))
                    .ToList();
                return parts.Count > 0 ? string.Join(" · ", parts) : null;
            }

            // Without an account, the captured delivery only shows while the ticket is a delivery
            // with no table.
            if (!IsDelivery || Delivery is null)
            {
                return null;
            }

            var address = Delivery.OneLine();
            // Notes are trimmed and joined with the same " · " separator the account branch uses.
            return string.IsNullOrWhiteSpace(Delivery.Notes) ? address : address + " · " + Delivery.Notes.Trim();
        }
    }

    /// <summary>
    /// Only a delivery still without an account is checked; once the ticket becomes an account the
    /// card reads its address from the account and no warning is raised.
    /// </summary>
    public string? CustomerCardWarning => IsDelivery && Account is null
        && DeliveryDetails.Validate(Customer?.Name, Customer?.Phone, Delivery).Count > 0
            ? "Faltan datos de entrega: nombre, teléfono, dirección, CP y ciudad."
            : null;

    /// <summary>
    /// La línea elegida, que se mueve con el táctil y se edita con el cursor cada vez que abre el ticket.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasSelectedLine))]
    public partial CartLineViewModel? SelectedLine { get; private set; }

    public bool HasSelectedLine => SelectedLine is not null;

    public bool HasLines => Lines.Count > 0;

    /// <summary>
    /// Sin líneas y sin cuenta abierta.
    /// </summary>
    public bool IsEmpty => Lines.Count == 0 && Account is null;

    /// <summary>
    /// Discounts are only offered on a new counter ticket: never on a table or an already opened
    /// account, whatever the user's permission.
    /// </summary>
    public bool CanApplyDiscount => _session.Can(TpvAction.ApplyDiscount) && Table is null && Account is null;

    [ObservableProperty]
    public partial long TotalCents { get; private set; }

    [ObservableProperty]
    public partial string TotalText { get; private set; } = "0,00 €";

    [ObservableProperty]
    public partial string SubtotalText { get; private set; } = "0,00 €";

    [ObservableProperty]
    public partial string DiscountText { get; private set; } = "0,00 €";

    [ObservableProperty]
    public partial string DiscountLabel { get; private set; } = "Descuento";

    [ObservableProperty]
    public partial bool HasDiscount { get; private set; }

    [ObservableProperty]
    public partial string TaxText { get; private set; } = "0,00 €";

    [ObservableProperty]
    public partial string ItemsText { get; private set; } = "0 elementos";

    [ObservableProperty]
    public partial string TotalsCaption { get; private set; } = "Ticket";

    [ObservableProperty]
    public partial string ChargeText { get; private set; } = "Cobrar 0,00 €";

    /// <summary>Artículos con tiempo de preparación que pasarán a cocina al enviar o cobrar.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasKitchen), nameof(KitchenText), nameof(KitchenHint))]
    public partial int KitchenUnits { get; private set; }

    public bool HasKitchen => KitchenUnits > 0;

    /// <summary>
    /// This sums the quantity of every line, not KitchenUnits, so the button count can differ from
    /// the kitchen hint when some lines have no preparation time.
    /// </summary>
    public string KitchenText =>
        $"Marchar · {Lines.Sum(l => l.Quantity)}";

    /// <summary>
    /// A table sends only what was added since the last send; without a table everything goes to
    /// the kitchen on charging.
    /// </summary>
    public string KitchenHint =>
        Table is null ? $"{KitchenUnits} a cocina al cobrar" : $"{KitchenUnits} para cocina en lo nuevo";

    public bool CanSendToKitchen => _tables.IsAvailable;

    /// <summary>
    /// Tickets en espera: lo que el cajero apartó para sacar a otro y volver a él después.
    /// </summary>
    public int ParkedCount => _parked.Count;

    public bool HasParked => _parked.HasAny;
}
