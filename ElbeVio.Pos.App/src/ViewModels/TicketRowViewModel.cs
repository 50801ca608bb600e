using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Data.Sales;
using ElbeVio.Pos.Data.Storage;

namespace ElbeVio.Pos.App.ViewModels;

// Fila de la lista de tickets: un ticket de venta o un abono.
public sealed partial class TicketRowViewModel : ObservableObject
{
    /// <summary>
    /// Fixed to Spanish so dates and amounts look the same whatever the system culture is.
    /// </summary>
    private static readonly CultureInfo Spanish = CultureInfo.GetCultureInfo("es-ES");

    private readonly Action<TicketRowViewModel> select;

    [ObservableProperty]
    private bool isSelected;

    public TicketRowViewModel(StoredSale stored, bool refunded, Action<TicketRowViewModel> select)
    {
        this.select = select;
        Stored = stored;
        IsRefunded = refunded;
    }

    public StoredSale Stored { get; }

    public string Number => Stored.InvoiceNumber;

    public bool IsRefund => Stored.Kind == Core.Contract.SaleKind.Refund;

    // Ticket de venta ya abonado por completo (con el importe devuelto).
    public bool IsRefunded { get; }

    // Ticket de venta ya abonado solo en parte (queda saldo sin devolver).
    public bool IsPartiallyRefunded { get; init; }

    /// <summary>
    /// Precedence matters. A refund ticket is always "Abono". A fully refunded sale wins over a
    /// partial one if both flags are set.
    /// </summary>
    public string KindText => IsRefund ? "Abono" : IsRefunded ? "Abonada" : IsPartiallyRefunded ? "Abono parcial" : "Venta";

    /// <summary>
    /// Day and month only, with a 24-hour clock, for example "05/03 14:07".
    /// </summary>
    public string TimeText => Stored.IssuedAt.ToString("dd/MM HH:mm", Spanish);

    public string TotalText => Money.FromCents(Stored.TotalCents).ToDisplayString();

    /// <summary>
    /// Any status other than pending, sending or rejected shows as uploaded, including values added
    /// to SyncStatus later.
    /// </summary>
    public string SyncText => Stored.SyncStatus switch
    {
        SyncStatus.Pending or SyncStatus.Sending => "Pendiente de subir",
        SyncStatus.Rejected => "Rechazada",
        _ => "Subida"
    };

    // Venta que aún no se ha subido al servidor.
    public bool IsPendingSync => Stored.SyncStatus is SyncStatus.Pending or SyncStatus.Sending;

    // Venta que el servidor no ha admitido: debe facturarse de nuevo a mano.
    public bool IsRejected => Stored.SyncStatus == SyncStatus.Rejected;

    // Por qué el servidor la rechazó, para poder rehacerla con los datos correctos.
    public string? RejectionReason =>
        !IsRejected ? null : Stored.LastErrorMessage ?? Stored.LastErrorCode;

    public bool IsInvoiced => Stored.InvoicedByNumber is not null;

    [RelayCommand]
    private void Select() => select(this);
}
