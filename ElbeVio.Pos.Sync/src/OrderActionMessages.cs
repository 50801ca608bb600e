/*
 * Turns a failed server call into a Spanish message for the till user, chosen first by the
 * exception's Code and then by its RejectionReason. RejectionReason is taken from the typed
 * conflict details, then from the status rejection, then from the "reason" string in the raw
 * details. Unknown codes and unknown UNPROCESSABLE reasons fall back to the exception's own
 * message. Network errors and timeouts get a message saying that an action already applied will
 * not be repeated.
 */
namespace ElbeVio.Pos.Sync;

public static class OrderActionMessages
{
    public static string Describe(PosApiException ex)
    {
        ArgumentNullException.ThrowIfNull(ex);
        // May be null, and a null reason only reaches the fallback arms. For example, FORBIDDEN
        // with no reason yields the "no lo permite" text followed by ex.Message.
        var reason = ex.RejectionReason;
        return ex.Code switch
        {
            "UNPROCESSABLE" => reason switch
            {
                "TERMINAL_SALE" => "Este pedido se cobró en un TPV: se abona o se factura desde ese terminal (Tickets › Este terminal), con su propio ticket.",
                "NOT_PAID" => "El pedido no está cobrado: las líneas se quitan de la cuenta (no se abonan).",
                "PARTIAL_QUANTITY" => "No quedan tantas unidades por abonar en esa línea (o el servidor solo abona la línea entera). Revisa el pedido: lo ya abonado sale como «Abonada».",
                "ONLINE_PAYMENT_PENDING" => "El cliente está pagando online. Espera a que termine el pago.",
                "NOT_DELIVERY" => "Los datos de envío solo se guardan en pedidos a domicilio.",
                "DELIVERY_DATA_REQUIRED" => "Un pedido a domicilio necesita nombre, teléfono y dirección de entrega.",
                "INVOICE_INVALID" => "No se puede emitir la factura: " + ex.Message,
                _ => ex.Message,
            },
            "FORBIDDEN" => reason == "ROLE"
                ? "Tu usuario no tiene permiso para hacerlo en el servidor. Pide a un encargado que lo autorice."
                : "El servidor no lo permite con este usuario: " + ex.Message,
            "ORDER_CONFLICT" => reason == "NOT_OPEN"
                ? "El pedido ya está anulado, devuelto o cerrado."
                : "El pedido ha cambiado en otro puesto. Revisa su estado y vuelve a intentarlo.",
            "NOT_FOUND" => "El pedido ya no existe en el servidor.",
            "VALIDATION_ERROR" => "Datos no válidos: " + ex.Message,
            "NETWORK_ERROR" or "TIMEOUT" =>
                "Sin respuesta del servidor. Vuelve a intentarlo cuando haya conexión: si ya se había hecho, no se repetirá.",
            _ => ex.Message,
        };
    }
}
