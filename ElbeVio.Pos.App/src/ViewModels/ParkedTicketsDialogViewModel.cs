/*
 * Builds the parked-ticket dialog: LoadAsync reads the stored list and wraps each ticket in a row
 * that holds callbacks back into the dialog. Recovering a row closes the dialog with that ticket
 * as its result. Discarding asks for confirmation, deletes through the store and then reloads the
 * list. Rows stay empty until OnShownAsync or LoadAsync runs.
 */
using System.Collections.ObjectModel;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Data.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>Una fila de la pila de tickets aparcados: recupera o descarta su ticket.</summary>
public sealed partial class ParkedTicketRowViewModel : ObservableObject
{
    /// <summary>
    /// Position given by LoadAsync, counted from 1; Title only uses it when the ticket has no
    /// label.
    /// </summary>
    private readonly int _number;
    private readonly string _userName;
    /// <summary>
    /// Captured once per load, so the elapsed time in Subtitle stays frozen until the list is
    /// reloaded.
    /// </summary>
    private readonly DateTimeOffset _now;
    /// <summary>
    /// Callbacks supplied by the dialog, so a row never touches the store or the dialog result
    /// itself.
    /// </summary>
    private readonly Action<ParkedTicketRowViewModel> _recover;
    private readonly Func<ParkedTicketRowViewModel, Task> _discard;

    public ParkedTicketRowViewModel(
        ParkedTicket ticket,
        int number,
        string userName,
        DateTimeOffset now,
        Action<ParkedTicketRowViewModel> recover,
        Func<ParkedTicketRowViewModel, Task> discard)
    {
        _number = number;
        _userName = userName;
        _now = now;
        _recover = recover;
        _discard = discard;
        Ticket = ticket;
    }

    public ParkedTicket Ticket { get; }

    /// <summary>«{Etiqueta}» o «Espera N» para los sin etiqueta.</summary>
    public string Title => Ticket.Label ?? $"Espera {_number}";

    /// <summary>«2 artículos · WEB · 21:14 (20 min)»: artículos, quién lo aparcó, y cuándo.
    /// La hora absoluta, además de la antigüedad.</summary>
    public string Subtitle =>
        $"{DisplayText.Count(Ticket.ItemCount, "artículo", "artículos")} · {_userName} · " +
        $"{DisplayText.Time(Ticket.ParkedAt)} ({DisplayText.Elapsed(_now - Ticket.ParkedAt, true)})";

    public string TotalText => Money.FromCents(Ticket.TotalCents).ToDisplayString();

    [RelayCommand]
    private void Recover() => _recover(this);

    [RelayCommand]
    private Task DiscardAsync() => _discard(this);
}

/// <summary>
/// La pila de tickets aparcados (<c>docs/pos-ux.md</c> §5). Lista y recupera; el descarte
/// confirma y borra. Diálogo pasivo: devuelve el ticket a recuperar, y
/// <see cref="PosViewModel"/> ejecuta la carga.
/// </summary>
public sealed partial class ParkedTicketsDialogViewModel : DialogViewModel<ParkedTicket>, INavigationAwareDialog
{
    private readonly ParkedTickets _parked;
    private readonly PosSession _session;
    private readonly IOverlayService _overlay;
    /// <summary>
    /// Maps the ticket's TpvUserId to a display name; any id not found shows as «otro usuario».
    /// </summary>
    private readonly IReadOnlyDictionary<string, string> _userNames;
    private readonly TimeProvider _clock;

    public ParkedTicketsDialogViewModel(
        ParkedTickets parked,
        PosSession session,
        IOverlayService overlay,
        IReadOnlyDictionary<string, string> userNames,
        TimeProvider clock)
    {
        _parked = parked;
        _session = session;
        _overlay = overlay;
        _userNames = userNames;
        _clock = clock;
    }

    public override string Title => "Tickets aparcados";

    public override double PanelWidth => 640;

    /// <summary>Filas en el orden que entrega <see cref="ParkedTickets.ListAsync"/>; el número
    /// de espera cuenta desde 1 en la primera.</summary>
    public ObservableCollection<ParkedTicketRowViewModel> Rows { get; } = new();

    [ObservableProperty]
    public partial bool IsEmpty { get; private set; }

    /// <summary>
    /// Starts true so the view shows the loading state before OnShownAsync has run.
    /// </summary>
    [ObservableProperty]
    public partial bool IsLoading { get; private set; } = true;

    public async Task OnShownAsync() => await LoadAsync();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasError))]
    public partial string? Error { get; private set; }

    public bool HasError => Error is not null;

    public async Task LoadAsync()
    {
        IsLoading = true;
        Error = null;
        try
        {
            // Read before the await so every row in one load measures its age against the same
            // instant.
            var now = _clock.GetLocalNow();
            var tickets = await _parked.ListAsync();
            // Cleared only after the fetch returns, so on reload the old rows stay visible while
            // waiting.
            Rows.Clear();
            // Pre-increment in the loop gives the first row 1, the second 2, and so on.
            var number = 0;
            foreach (var t in tickets)
                Rows.Add(new ParkedTicketRowViewModel(
                    t,
                    ++number,
                    _userNames.GetValueOrDefault(t.TpvUserId, "otro usuario"),
                    now,
                    r =>
                    {
                        // Only closes the dialog with this ticket as the result; the caller loads
                        // it.
                        Close(r.Ticket);
                    },
                    DiscardAsync));
            IsEmpty = Rows.Count == 0;
        }
        catch (Exception e)
        {
            Rows.Clear();
            // Kept false on error so the empty-list message does not appear next to the error
            // text.
            IsEmpty = false;
            Error = $"No se pudo leer la lista de aparcados: {e.Message}";
        }
        finally
        {
            IsLoading = false;
        }
    }

    private async Task DiscardAsync(ParkedTicketRowViewModel row)
    {
        // Descartar un aparcado es irreversible: el ticket se borra.
        if (!await _overlay.ConfirmAsync(
                "Descartar ticket aparcado",
                $"«{row.Title}» ({row.TotalText}) se quita de la lista. No se puede deshacer.",
                "Descartar",
                true,
                "Cancelar"
            ))
            return;

        try
        {
            // The discard is recorded with the id of the user of the current session.
            await _parked.DiscardAsync(row.Ticket.ParkedId, _session.RequireUser().Id);
        }
        catch (Exception e)
        {
            // A failed discard is reported to the user rather than rethrown.
            await _overlay.AlertAsync("No se pudo descartar", e.Message);
        }
        // Reached after success or failure, so the list shows whatever the store now holds. A
        // cancelled confirmation returns earlier and skips the reload.
        await LoadAsync();
    }
}
