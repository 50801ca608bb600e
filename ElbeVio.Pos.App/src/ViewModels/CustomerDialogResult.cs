using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Sales;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>
/// What the cashier decided for the ticket: the customer, how it is served,
/// and the delivery details.
/// </summary>
public sealed record CustomerDialogResult(TicketCustomer? Customer, SaleOrderType OrderType, DeliveryDetails? Delivery);
