using System.Globalization;
using System.Text.RegularExpressions;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Sync;

namespace ElbeVio.Pos.App.Services;

/// <summary>
/// Los textos de las cuentas REST que se repiten en más de una pantalla (mesas, barras de
/// envío y recogida). Funciones puras: cada ventana sigue formateando lo suyo (los totales,
/// las del encargo) y esto solo lo que el panel leía igual en todas partes.
/// </summary>
public static class AccountText
{
    private static readonly CultureInfo Spanish = CultureInfo.GetCultureInfo("es-ES");

    /// <summary>«Mesa X». Un nombre que ya empieza por «Mesa» se deja tal cual.</summary>
    public static string TableTitle(string name) => string.IsNullOrWhiteSpace(name) ? "Mesa"
        : name.StartsWith("Mesa", StringComparison.OrdinalIgnoreCase) ? name
        : "Mesa " + name;

    /// <summary>«21 %».</summary>
    public static string Percent(double percent) => percent.ToString("0.##", Spanish) + " %";

    /// <summary>
    /// La línea que el panel lleva escribiendo igual en el cobro, la prefactura y el encargo:
    /// qué descuento se está cobrando — el del descuento activo o el de la tarifa de la cuenta,
    /// que es el que ellos realmente aplicaron.
    /// </summary>
    public static string DiscountLabel(OpenOrder account)
    {
        ArgumentNullException.ThrowIfNull(account);
        return account.DiscountPercent is { } percent and > 0
            ? "Descuento " + Percent(percent)
            : "Descuento de la cuenta";
    }

    /// <summary>
    /// Los datos de entrega de una cuenta a domicilio. El servidor los guarda aparte desde esta
    /// versión del panel; las cuentas anteriores solo traen la dirección escrita -código postal y
    /// ciudad juntos- y se separan con su mismo criterio, que es el de su ficha de cliente.
    /// </summary>
    public static OpenOrderDelivery? DeliveryOf(OpenOrder account)
    {
        ArgumentNullException.ThrowIfNull(account);
        if (account.Delivery is { } delivery) return delivery;

        var text = account.DeliveryAddress?.Trim();
        if (string.IsNullOrEmpty(text)) return null;

        // Token 0 is never taken as the postal code (j stops at 1), so the address always keeps at
        // least one part. The search runs from the end, so the last token that looks like a code
        // wins. Example: "Calle Mayor 3, 28013 Madrid" gives address "Calle Mayor 3", code 28013,
        // city Madrid.
        var tokens = text.Split(',').Select(t => t.Trim()).ToList();
        for (var j = tokens.Count - 1; j >= 1; j--)
        {
            // Takes a 4–5 digit code, optionally followed by the city in the same token. The 100
            // ms timeout makes a slow match throw RegexMatchTimeoutException rather than hang.
            var p = Regex.Match(tokens[j], @"^(\d{4,5})(?:\s+(.+))?$", RegexOptions.None,
                TimeSpan.FromMilliseconds(100));
            if (!p.Success) continue;
            var address = string.Join(", ", tokens.Take(j).Where(t => t.Length > 0));
            // All tokens before the code are empty, so there is no street. The whole text then
            // drops to the plain fallback below.
            if (address.Length == 0) break;
            var rest = tokens.Skip(j + 1).Where(t => t.Length > 0).ToList();
            var city = p.Groups[2].Success ? p.Groups[2].Value.Trim() : null;
            // The city was written in the next token instead, e.g. "Calle X, 28013, Madrid".
            // Whatever follows the city becomes the province.
            if (city is null && rest.Count > 0) { city = rest[0]; rest.RemoveAt(0); }
            return new OpenOrderDelivery
            {
                Address = address,
                PostalCode = p.Groups[1].Value,
                City = city,
                Province = rest.Count > 0 ? string.Join(", ", rest) : null,
                Notes = account.DeliveryNotes,
            };
        }
        // No token matched, so the text is kept whole as the address and the code and city are
        // left empty.
        return new OpenOrderDelivery { Address = text, Notes = account.DeliveryNotes };
    }

    /// <summary>«4 comensales». Nada si el dato no viene.</summary>
    public static string Guests(int? guests) => guests switch
    {
        > 0 and 1 => "1 comensal",
        > 1 => $"{guests} comensales",
        _ => string.Empty,
    };

    /// <summary>El estado de las líneas respecto a la cocina, tal como lo calcula el servidor.</summary>
    public static string Kitchen(string status) => status switch
    {
        "NOT_SENT" => "Sin enviar",
        "PARTIAL" => "Parte en espera",
        "READY" => "Listo",
        "NONE" => "Sin líneas",
        _ => "En cocina",
    };

    /// <summary>
    /// El estado en cocina de una ronda y su hora (« · 13:05»), para la venta y para Mesas.
    /// </summary>
    public static (string Kitchen, string When) Round(OpenOrderRound? round, IEnumerable<OpenOrderLine> lines, TimeProvider clock)
    {
        ArgumentNullException.ThrowIfNull(lines);
        // Round metadata wins. Without it, the status comes from the lines: 3 of 3 sent gives
        // "SENT", 1 of 3 gives "PARTIAL", 0 of 3 gives "NOT_SENT".
        var kitchen = round?.KitchenStatus
                      ?? (lines.All(l => l.SentToKitchen) ? "SENT"
                       : lines.Any(l => l.SentToKitchen) ? "PARTIAL" : "NOT_SENT");
        // The time suffix appears only when the round has metadata. For example: "Ronda 2 · 13:05
        // · …".
        var when = round is null ? "" : " · " + DisplayText.LocalTime(round.CreatedAt, clock);
        return (kitchen, when);
    }

    /// <summary>
    /// El estado concreto de una línea: la de cocina, una de fase a la espera del envío por
    /// tiempos o una que aún no se ha mandado.
    /// </summary>
    public static string LineStatus(OpenOrderLine line)
    {
        ArgumentNullException.ThrowIfNull(line);
        if (line.SentToKitchen) return "En cocina";
        // First-course lines and lines without a course never show as waiting. Once FiredAt is
        // set, a line that is still unsent reads "Sin enviar".
        return line.Course is > 1 and var course && line.FiredAt is null
            ? Courses.Plural(course) + " en espera"
            : "Sin enviar";
    }

    /// <summary>
    /// Qué ha cambiado entre la cuenta que se quería guardar y la que hay al releerla: el dueño
    /// lo ve antes de repetir, porque a veces basta con comprobarlo y no hay que cambiar nada.
    /// </summary>
    public static IReadOnlyList<string> Changes(OpenOrder before, OpenOrder? after, string reason)
    {
        ArgumentNullException.ThrowIfNull(before);
        var messages = new List<string>();

        // A NOT_OPEN reason counts as closed even when the reread order still reports IsOpen. No
        // line diff is shown for a closed order.
        if (after is null || !after.IsOpen || reason == "NOT_OPEN")
        {
            messages.Add(after is null
                ? "La cuenta ya no existe."
                : "La cuenta ya no está abierta: se ha cobrado, anulado o juntado con otra mesa.");
            return messages;
        }

        // Line Ids must be unique within each order; a duplicate makes ToDictionary throw.
        var old = before.Lines.ToDictionary(l => l.Id, StringComparer.Ordinal);
        var now = after.Lines.ToDictionary(l => l.Id, StringComparer.Ordinal);
        foreach (var line in after.Lines.Where(l => !old.ContainsKey(l.Id)))
            messages.Add($"Añadido: {line.Quantity} × {line.Name}");
        foreach (var line in before.Lines.Where(l => !now.ContainsKey(l.Id)))
            messages.Add($"Quitado: {line.Quantity} × {line.Name}");
        // Only lines present on both sides are compared here. Added and removed lines were already
        // listed above.
        foreach (var line in after.Lines.Where(l => old.TryGetValue(l.Id, out var was) && was.Quantity != l.Quantity))
            messages.Add($"{line.Name}: {old[line.Id].Quantity} → {line.Quantity}");

        if (!string.Equals(before.TableId, after.TableId, StringComparison.Ordinal))
            messages.Add($"Ahora está en la {TableTitle(after.TableName!).ToLower(Spanish)}.");
        if (after.DiscountCents != before.DiscountCents)
            messages.Add($"Descuento: {Core.Money.FromCents(before.DiscountCents).ToDisplayString()} → {Core.Money.FromCents(after.DiscountCents).ToDisplayString()}");
        if (!string.Equals(before.CustomerName, after.CustomerName, StringComparison.Ordinal)
            || !string.Equals(before.CustomerPhone, after.CustomerPhone, StringComparison.Ordinal))
        {
            var who = string.Join(" · ", new[] { after.CustomerName, after.CustomerPhone }
                .Where(t => !string.IsNullOrWhiteSpace(t)));
            messages.Add(who.Length == 0 ? "Se ha quitado el cliente." : $"Cliente: {who}");
        }
        if (!string.Equals(before.DeliveryAddress, after.DeliveryAddress, StringComparison.Ordinal)
            || !string.Equals(before.DeliveryNotes, after.DeliveryNotes, StringComparison.Ordinal))
            messages.Add($"Entrega: {after.DeliveryAddress ?? "sin dirección"}");
        if (!string.Equals(before.Notes, after.Notes, StringComparison.Ordinal))
            messages.Add(string.IsNullOrWhiteSpace(after.Notes) ? "Se han quitado las notas." : $"Notas: {after.Notes}");
        if (after.PaidCents != before.PaidCents)
            messages.Add($"Pagado a cuenta: {Core.Money.FromCents(after.PaidCents).ToDisplayString()}");
        if (after.TotalCents != before.TotalCents)
            messages.Add($"Total: {Core.Money.FromCents(before.TotalCents).ToDisplayString()} → {Core.Money.FromCents(after.TotalCents).ToDisplayString()}");

        // The list is never empty, so the caller always has something to show. This message covers
        // changes the checks above don't look at.
        if (messages.Count == 0)
            messages.Add("Otro terminal la ha modificado (importes, pagos o estado).");
        return messages;
    }

    /// <summary>
    /// Una llamada que no ha ido bien, en español y con el motivo que da el servidor cuando lo
    /// hay: «no aceptado» a secas no le dice nada al dueño — puede ser que ya la ha cobrado otro
    /// o que la gestiona otro panel —, y «tiempo de espera agotado» tiene que quedar distinto de
    /// una negativa de la empresa para que sepa si debe repetirla o esperar.
    /// </summary>
    public static string Error(PosApiException ex)
    {
        ArgumentNullException.ThrowIfNull(ex);
        return ex.Code switch
        {
            "FORBIDDEN" => "El servidor no lo permite con este usuario: " + ex.Message,
            "NETWORK_ERROR" or "TIMEOUT" =>
                "Sin respuesta del servidor. Vuelve a intentarlo cuando haya conexión: si ya se había hecho, no se repetirá.",
            "NOT_FOUND" => "La cuenta ya no existe en el servidor.",
            "UNPROCESSABLE" when ex.RejectionReason is not null => OrderActionMessages.Describe(ex),
            _ => ex.Message,
        };
    }
}
