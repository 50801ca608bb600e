using System;
using System.Collections.Generic;
using System.Linq;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>Descuento del propio ticket. El valor elegido se devuelve a la pantalla de venta.</summary>
public sealed partial class DiscountDialogViewModel : DialogViewModel<DiscountChoice>, IKeypadHost
{
    private readonly string? _caption;

    public NumericEntry KeypadEntry => Amount;

    public DiscountDialogViewModel(
        long linesTotalCents,
        bool hasDiscount,
        bool percentOnly = false,
        string? caption = null)
    {
        LinesTotalCents = linesTotalCents;
        HasDiscount = hasDiscount;
        // With percentOnly the manual amount is hidden and the window narrows from 720 to 460.
        AllowsAmount = !percentOnly;
        _caption = caption;
        Amount = NumericEntry.ForMoney();
        // Any keypad edit clears a shown error and re-evaluates whether Apply is enabled, so an
        // amount of zero keeps it disabled.
        Amount.Changed += (_, _) =>
        {
            Error = null;
            ApplyAmountCommand.NotifyCanExecuteChanged();
        };
        // Each preset closes the dialog straight away; the lambda captures its own p, so the 15
        // button returns 15 and no amount.
        Percents = new[] { 5, 10, 15, 20, 25, 50, 100 }
            .Select(p => new PercentOptionViewModel(p, () => Close(new DiscountChoice(p, null, false))))
            .ToList();
    }

    public override string Title => "Descuento";
    // Sin campo de importe manual la ventana es sólo de porcentaje: queda estrecha. El teclado
    // táctil suele ser la parte ancha, así que la ventana se ensancha cuando se necesita.
    public override double PanelWidth => AllowsAmount ? 720 : 460;

    /// <summary>Importe de partida: las líneas activas del ticket (con sus descuentos por línea).</summary>
    public long LinesTotalCents { get; }
    public bool AllowsAmount { get; }

    /// <summary>En los descuentos de producto o categoría el reparto ya está decidido y el usuario
    /// sólo acota su alcance: el subtítulo no debe seguir hablando del ticket.</summary>
    public string LinesTotalText => _caption ?? $"Importe del ticket: {Money.FromCents(LinesTotalCents).ToDisplayString()}";

    public bool HasDiscount { get; }
    public NumericEntry Amount { get; }
    public IReadOnlyList<PercentOptionViewModel> Percents { get; }

    [ObservableProperty]
    private string? _error;

    private bool CanApplyAmount() => Amount.Cents > 0;

    [RelayCommand(CanExecute = nameof(CanApplyAmount))]
    private void ApplyAmount()
    {
        // The percent buttons need no cap, but a typed amount above the ticket total is refused
        // here rather than clamped; the dialog stays open showing the error.
        if (Amount.Cents > LinesTotalCents)
        {
            Error = "El descuento no puede ser mayor que el ticket.";
            return;
        }
        // Exactly one of percent, amount or remove is set in each DiscountChoice this dialog
        // returns.
        Close(new DiscountChoice(null, Amount.Cents, false));
    }

    [RelayCommand]
    private void RemoveDiscount() => Close(new DiscountChoice(null, null, true));
}

/// <summary>Una fila de <c>DiscountDialog.axaml</c>: su etiqueta y el comando que aplica ese
/// porcentaje.</summary>
public sealed partial class PercentOptionViewModel : ObservableObject
{
    private readonly Action _apply;

    public PercentOptionViewModel(int percent, Action apply)
    {
        _apply = apply;
        Label = $"{percent} %";
    }

    public string Label { get; }

    [RelayCommand]
    private void Apply() => _apply();
}
