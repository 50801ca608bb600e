/*
 * Shows one cash session from the history as a display row: its date, opening and closing times
 * with the closer's name, the Z-report sales total and the cash difference, all formatted with the
 * Spanish culture. Selecting the row calls the callback given to the constructor and passes the
 * row itself.
 */
using System;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Data.Cash;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>
/// Una sesión de caja y el resultado de su cierre, como fila del histórico.
/// Al seleccionarla se avisa a quien la creó.
/// </summary>
public sealed partial class ClosedSessionRowViewModel : ObservableObject
{
    private static readonly CultureInfo Spanish = CultureInfo.GetCultureInfo("es-ES");

    private string _closedByName;
    private readonly Action<ClosedSessionRowViewModel> _select;

    public ClosedSessionRowViewModel(CashSessionRecord session, string closedByName, Action<ClosedSessionRowViewModel> select)
    {
        _closedByName = closedByName;
        _select = select;
        Session = session;
    }

    /// <summary>Sesión de origen.</summary>
    public CashSessionRecord Session { get; }

    /// <summary>
    /// Uses the closing time, or the opening time while ClosedAt is null.
    /// </summary>
    public string DateText => (Session.ClosedAt ?? Session.OpenedAt).ToString("ddd d MMM yyyy", Spanish);

    /// <summary>
    /// With no ClosedAt, the part after the dash stays empty.
    /// </summary>
    public string TimesText =>
        $"{Session.OpenedAt.ToString("dd/MM HH:mm", Spanish)} – {Session.ClosedAt?.ToString("dd/MM HH:mm", Spanish)} · {_closedByName}";

    /// <summary>
    /// With no Z report, sales show as zero.
    /// </summary>
    public string SalesText => Money.FromCents(Session.ZReport?.TotalSalesCents ?? 0L).ToDisplayString();

    /// <summary>
    /// A null difference counts as zero, so the row shows as balanced; -250 cents sets IsShort.
    /// </summary>
    public long Difference => Session.DifferenceCents ?? 0L;
    public string DifferenceText => CashViewModel.DifferenceText(Difference);
    public bool IsBalanced => Difference == 0;
    public bool IsShort => Difference < 0;
    public bool IsOver => Difference > 0;

    [ObservableProperty]
    private bool _isSelected;

    [RelayCommand]
    private void Select() => _select(this);
}
