using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Data.Storage;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ElbeVio.Pos.App.Services;

/// <summary>
/// Servicio compartido de tickets aparcados/cola de órdenes remotas.
/// Envuelve <see cref="IParkedTicketStore"/> y expone los contadores observables de tickets
/// aparcados activos y de los asignables a mesa.
/// </summary>
public sealed partial class ParkedTickets : ObservableObject
{
    /// <summary>
    /// Every public operation delegates to this store; the counters below only reflect it after a
    /// recount.
    /// </summary>
    private IParkedTicketStore _store;

    public ParkedTickets(IParkedTicketStore store)
    {
        _store = store;
    }

    /// <summary>Nº de tickets activos (cualquiera de los dos tipos). Alimenta el botón de la barra.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAny))]
    public partial int Count { get; private set; }

    public bool HasAny => Count > 0;

    #region Mapeo ticket ↔ payload

    /// <summary>Serializa el payload de un ticket aparcado (misma política que los demás payloads).</summary>
    public static string Serialize(ParkedTicketPayload payload)
    {
        return JsonSerializer.Serialize(payload, AppJsonContext.Default.ParkedTicketPayload);
    }

    /// <summary>
    /// Reconstruye el payload de un ticket aparcado. Tolerante a campos ausentes (todo opcional:
    /// devuelve lo que venga) y estricto con el JSON malformado: <see cref="JsonException"/> con un
    /// mensaje usuario-friendly que la vista mostrará en el toast.
    /// </summary>
    public static ParkedTicketPayload Deserialize(string json)
    {
        // Empty or whitespace input is reported as a JsonException so callers handle one exception
        // type for every unreadable ticket.
        if (string.IsNullOrWhiteSpace(json))
        {
            throw new JsonException("El ticket aparcado no tiene contenido.");
        }
        ParkedTicketPayload payload;
        try
        {
            // The source-generated context is the same one Serialize uses, so a ticket parked by
            // this service always round-trips.
            payload = JsonSerializer.Deserialize<ParkedTicketPayload>(json, AppJsonContext.Default.ParkedTicketPayload);
        }
        catch (JsonException ex)
        {
            // Both parser failures are rewrapped with a message the view can show as is, keeping
            // the original as the inner exception.
            throw new JsonException(
                "El contenido del ticket aparcado no se puede leer (" + ex.Message + ").", ex);
        }
        catch (NotSupportedException ex)
        {
            throw new JsonException(
                "El contenido del ticket aparcado no se puede leer (" + ex.Message + ").", ex);
        }
        // A literal "null" document parses without error, so it is rejected here with the same
        // message as empty input.
        if (payload is null)
        {
            throw new JsonException("El ticket aparcado no tiene contenido.");
        }
        // Se descartan las líneas nulas del array; una línea presente pero no válida rechaza el ticket.
        List<ParkedTicketLine> lines = [.. (payload.Lines ?? [])
            .Where(static l => l is not null)
            .Select(static l => l with
            {
                // Los modificadores nulos se descartan.
                Modifiers = [.. (l.Modifiers ?? []).Where(static m => m is not null)],
            })];
        // Validation runs after null lines are dropped, so a null entry is tolerated but a line
        // with no name, zero quantity, negative price or NaN or negative tax rejects the whole
        // ticket.
        foreach (ParkedTicketLine line in lines)
        {
            if (string.IsNullOrWhiteSpace(line.Name)
                || line.Quantity <= 0
                || line.UnitPriceCents < 0
                || double.IsNaN(line.TaxRate)
                || line.TaxRate < 0)
            {
                throw new JsonException(
                    $"El ticket aparcado tiene una línea que no es válida ({line.Name}, {line.Quantity} ud.).");
            }
        }
        // An unknown numeric order type, for example one written by a newer build, falls back to
        // TakeAway instead of failing.
        SaleOrderType orderType = Enum.IsDefined(payload.OrderType) ? payload.OrderType : SaleOrderType.Takeaway;
        // The cleaned line list replaces the original, so callers never see null lines or null
        // modifiers.
        return payload with { OrderType = orderType, Lines = lines };
    }

    #endregion
    #region Refresco y consultas

    /// <summary>
    /// Recalcula <see cref="Count"/> descartando antes los tickets caducados (tras cerrar caja,
    /// aparcados anteriores a la caja dejan de contar y se marcan <c>expired</c>).
    /// </summary>
    public async System.Threading.Tasks.Task<int> RefreshAsync(CancellationToken ct = default)
    {
        // Expiry must run before the recount; otherwise tickets older than the last cash close
        // would still be counted.
        int expired = await _store.ExpireAfterCashCloseAsync(ct).ConfigureAwait(true);
        await RecountAsync(ct).ConfigureAwait(true);
        return expired;
    }

    public Task<IReadOnlyList<ParkedTicket>> ListAsync(CancellationToken ct = default)
    {
        return _store.ListActiveAsync(ct);
    }

    /// <summary>
    /// Tickets activos asignables a mesa.
    /// </summary>
    public async System.Threading.Tasks.Task<IReadOnlyList<ParkedTicket>> ListForTablesAsync(
        CancellationToken ct = default)
    {
        IReadOnlyList<ParkedTicket> active = await _store.ListActiveAsync(ct).ConfigureAwait(true);
        // Filters the same active list the counters use, so its length matches ForTablesCount
        // after a recount.
        return [.. active.Where(static p => p.IsForTable)];
    }

    #endregion
    #region Contadores

    /// <summary>Recalcula los contadores y notifica.</summary>
    private async Task RecountAsync(CancellationToken ct)
    {
        // Both counters come from a single query so Count and ForTablesCount never reflect
        // different snapshots.
        IReadOnlyList<ParkedTicket> active = await _store.ListActiveAsync(ct).ConfigureAwait(true);
        Count = active.Count;
        ForTablesCount = active.Count(static p => p.IsForTable);
        // Changed fires after both properties are set, so handlers read consistent values.
        Changed?.Invoke(this, EventArgs.Empty);
    }


    #endregion
    #region Contador de aparcados de mesa

    /// <summary>
    /// Aparcados activos asignables a mesa.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasForTables))]
    public partial int ForTablesCount { get; private set; }

    public bool HasForTables => ForTablesCount > 0;

    #endregion
    #region Eventos

    public event EventHandler? Changed;

    #endregion
    #region Aparcar / recuperar / anular

    /// <summary>Aparca por separado y refresca los contadores. Devuelve el ticket aparcado.</summary>
    public async Task<ParkedTicket> ParkAsync(
        string tpvUserId, string? label, ParkedTicketPayload payload, long totalCents,
        CancellationToken ct = default, string? tableId = null, string? tableName = null)
    {
        ArgumentNullException.ThrowIfNull(payload);
        // Total quantity is the sum over lines, for example 2 + 1 + 3 gives 6; payload.Lines must
        // not be null here, since Serialize/Deserialize only normalise it on the read side.
        ParkedTicket parked = await _store.ParkAsync(
            new ParkedTicketDraft(tpvUserId, label, payload.Lines.Sum(static l => l.Quantity), totalCents,
                Serialize(payload)) { TableId = tableId, TableName = tableName },
            ct).ConfigureAwait(true);
        // Every mutating call recounts afterwards so the bar button and table counters stay in
        // step with the store.
        await RecountAsync(ct).ConfigureAwait(true);
        return parked;
    }

    public async Task<ParkedTicket> TakeAsync(string parkedId, string tpvUserId, CancellationToken ct = default)
    {
        ParkedTicket taken = await _store.TakeAsync(parkedId, tpvUserId, ct).ConfigureAwait(true);
        await RecountAsync(ct).ConfigureAwait(true);
        return taken;
    }

    /// <summary>
    /// Reactiva un ticket aparcado devolviéndolo a la lista activa y refresca los contadores.
    /// </summary>
    public async Task<bool> ReactivateAsync(string parkedId, string? reason, CancellationToken ct = default)
    {
        bool done = await _store.ReactivateAsync(parkedId, reason, ct).ConfigureAwait(true);
        await RecountAsync(ct).ConfigureAwait(true);
        return done;
    }

    public async Task<bool> DiscardAsync(string parkedId, string tpvUserId, CancellationToken ct = default)
    {
        bool done = await _store.DiscardAsync(parkedId, tpvUserId, ct).ConfigureAwait(true);
        await RecountAsync(ct).ConfigureAwait(true);
        return done;
    }

    #endregion
}
