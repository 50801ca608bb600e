using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.Sync;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>What drives an open of the invoice-buyer dialog, beyond the ticket's own identity: the
/// customer directory, whether the terminal is online, the clock, the terminal user, and — when the
/// ticket already names one — the buyer entry to pre-fill from.</summary>
public sealed record InvoiceCustomerOptions(
    ICustomerDirectory Directory, bool IsOnline, System.TimeProvider Clock, string TpvUserId,
    TicketCustomer? Customer = null);
