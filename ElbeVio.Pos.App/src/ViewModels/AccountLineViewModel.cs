/*
 * Builds the display and edit state for a ticket's rounds and lines. TicketRoundViewModel holds a
 * round's title, its pending flag and its line objects. AccountLineViewModel wraps one
 * OpenOrderLine and derives read-only texts from it. Selection and removal go through callbacks
 * supplied by the owner, which receive the line itself and, for removal, a unit count or null.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>A round on the ticket; its title is shown uppercased.</summary>
public sealed class TicketRoundViewModel
{
    public TicketRoundViewModel(string title, bool isPending, IEnumerable<object> lines)
    {
        // Uppercasing uses Spanish culture rules rather than the current culture, so the result is
        // the same on every machine.
        Title = title.ToUpper(CultureInfo.GetCultureInfo("es-ES"));
        IsPending = isPending;
        Lines = lines;
    }

    public string Title { get; }

    /// <summary>Whether this is the in-progress round.</summary>
    public bool IsPending { get; }

    public IEnumerable<object> Lines { get; }
}

/// <summary>Display + edit-target state for one ticket line.</summary>
public sealed partial class AccountLineViewModel : ObservableObject
{
    private readonly Action<AccountLineViewModel> _select;
    private readonly Func<AccountLineViewModel, int?, Task> _remove;
    private readonly Func<bool> _canRemoveSent;

    public AccountLineViewModel(
        OpenOrderLine line,
        Action<AccountLineViewModel> select,
        Func<AccountLineViewModel, int?, Task> remove,
        Func<bool> canRemoveSent)
    {
        _select = select;
        _remove = remove;
        _canRemoveSent = canRemoveSent;
        Line = line;
    }

    /// <summary>
    /// The canRemoveSent callback is called again on every read, so the label follows its current
    /// answer. Lines not yet sent always show plain "Quitar".
    /// </summary>
    public string RemoveText => Line.SentToKitchen && !_canRemoveSent() ? "Quitar · PIN" : "Quitar";

    public OpenOrderLine Line { get; }

    public string Id => Line.Id;

    public string Name => Line.Name;

    public string QuantityText => Line.Quantity.ToString(CultureInfo.InvariantCulture);

    public string LineAmountText => DisplayText.Plain(Line.TotalCents);

    public bool IsSentToKitchen => Line.SentToKitchen;

    public string StatusText => AccountText.LineStatus(Line);

    public string CourseText => Line.Course is { } course ? Courses.Short(course) : string.Empty;

    /// <summary>Complements and notes joined under the name, e.g. "sin hielo · +tónica · para llevar".</summary>
    public string DetailText =>
        string.Join(
            " · ",
            new[]
            {
                Line.Modifiers.Count > 0 ? string.Join(" · ", Line.Modifiers.Select(m => m.PriceCents == 0 ? m.Name : m.Name + " +" + DisplayText.Plain(m.PriceCents))) : null,
                string.IsNullOrWhiteSpace(Line.Notes) ? null : Line.Notes.Trim(),
            }.Where(t => t != null));

    /// <summary>
    /// This is false when there are no modifiers and the notes are blank, because both parts are
    /// null and the join returns an empty string.
    /// </summary>
    public bool HasDetail => DetailText.Length > 0;

    /// <summary>
    /// A single-unit line offers only whole removal.
    /// </summary>
    public bool CanRemoveOne => Line.Quantity > 1;

    [ObservableProperty]
    public partial bool IsSelected { get; set; }

    [RelayCommand]
    private void Select() => _select(this);

    [RelayCommand]
    private Task RemoveOneAsync() => _remove(this, 1);

    [RelayCommand]
    private Task RemoveAsync() => _remove(this, null);
}
