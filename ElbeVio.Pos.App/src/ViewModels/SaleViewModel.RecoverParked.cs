/*
 * Brings a parked ticket back into the current sale. The payload is decoded first, so an
 * unreadable ticket stays parked and the screen is left unchanged. If the cart has lines, the user
 * chooses to park them, merge, or cancel. Only then is the ticket taken from the store for the
 * signed-in user and applied to the cart. If applying fails, the ticket is reactivated. When the
 * cart was replaced rather than merged, its table is restored.
 */
using System.Text.Json;
using ElbeVio.Pos.App.Navigation;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Data.Storage;
using Microsoft.Extensions.Logging;

namespace ElbeVio.Pos.App.ViewModels;

public sealed partial class SaleViewModel : ViewModelBase, INavigationAware, ISectionPage
{
    /// <summary>Recupera un ticket aparcado: pregunta qué hacer con el ticket en pantalla, lo saca de Aparcados y lo pone en la venta.</summary>
    public async Task RecoverParkedAsync(ParkedTicket ticket)
    {
        ArgumentNullException.ThrowIfNull(ticket);

        ParkedTicketPayload payload;
        try
        {
            payload = ParkedTickets.Deserialize(ticket.PayloadJson);
        }
        catch (JsonException ex)
        {
            _log.LogError(ex, "Ticket aparcado ilegible {ParkedId}", ticket.ParkedId);
            await _overlay.AlertAsync("No se pudo recuperar", ex.Message + " El ticket sigue en Aparcados; avisa a soporte.");
            return;
        }

        var merge = false;
        if (HasLines)
        {
            var label = ticket.Label ?? "el ticket aparcado";
            var choice = await _overlay.ShowAsync<string>(new ChoiceDialogViewModel(
                "Hay un ticket en curso",
                $"Tienes {ItemsText} en pantalla ({TotalText}). ¿Qué hacemos al recuperar «{label}»?",
                [
                    new ChoiceOption("park", "Aparcar el actual y recuperar", "El ticket en pantalla queda en Aparcados.", ChoiceKind.Primary, false),
                    new ChoiceOption("merge", "Juntar los dos tickets", "Las líneas del aparcado se añaden a las de ahora.", ChoiceKind.Secondary, false),
                ],
                "Cancelar"));
            switch (choice)
            {
                case "park":
                    // If parking the on-screen ticket fails, stop here so the cart is not
                    // overwritten by the recovered one.
                    if (!await ParkCurrentAsync(Customer?.Name))
                    {
                        return;
                    }

                    break;
                case "merge":
                    merge = true;
                    break;
                // Cancel, or any other dialog result, leaves everything as it was.
                default:
                    return;
            }
        }

        ParkedTicket? taken;
        try
        {
            // A store error is shown and leaves the ticket untouched. A null result means someone
            // else already took it.
            taken = await _parked.TakeAsync(ticket.ParkedId, _session.RequireUser().Id);
        }
        catch (PosException ex)
        {
            await _overlay.AlertAsync("No se pudo recuperar", ex.Message);
            return;
        }

        if (taken is null)
        {
            await _overlay.AlertAsync("No se pudo recuperar", "Ese ticket ya no está aparcado: se recuperó en otra pantalla o caducó con el cierre de caja.");
            return;
        }

        try
        {
            // The third argument tells the apply step whether the parked ticket belonged to a
            // table.
            ApplyParked(payload, merge, ticket.TableId is not null);
        }
        catch (Exception ex)
        {
            _log.LogError(ex, "No se pudo poner en el ticket el aparcado {ParkedId}", ticket.ParkedId);
            // Only a replace clears the half-applied cart. On a merge, the lines that were already
            // there are kept. Either way the ticket returns to Aparcados with the error text.
            if (!merge)
            {
                ResetCart();
            }

            await _parked.ReactivateAsync(ticket.ParkedId, ex.Message);
            await _overlay.AlertAsync("No se pudo recuperar", RecoverFailedText(ex));
            return;
        }

        // A merge never restores a table. A replace does so only when the parked ticket had one.
        if (!merge && ticket.TableId is not null)
        {
            try
            {
                await RestoreTableAsync(ticket.TableId, ticket.TableName, payload.Guests);
            }
            catch (Exception ex)
            {
                _log.LogWarning(ex, "No se pudo volver a la mesa del aparcado {ParkedId}", ticket.ParkedId);
                _overlay.Toast("Ticket recuperado sin su mesa (" + AccountText.TableTitle(ticket.TableName) + "): elígela con el botón Mesa.", ToastKind.Warning);
                // Returning here means the warning toast is shown instead of the success toast,
                // while the recovered lines stay in the cart.
                return;
            }
        }

        // Because of operator precedence, the label suffix attaches only to the recovered message,
        // so a merge shows plain "Tickets juntados".
        _overlay.Toast(
            merge ? "Tickets juntados" : "Ticket recuperado" + (ticket.Label is null ? string.Empty : " · " + ticket.Label),
            ToastKind.Success);
    }
}
