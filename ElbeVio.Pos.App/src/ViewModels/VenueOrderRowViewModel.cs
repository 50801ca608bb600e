using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>
/// Fila del listado de pedidos: solo muestra y selecciona.
/// </summary>
public sealed partial class VenueOrderRowViewModel: ObservableObject
{
    /// <summary>
    /// Times are formatted with a fixed Spanish culture rather than the machine's culture.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Spanish =
        System.Globalization.CultureInfo.GetCultureInfo("es-ES");

    private Action<VenueOrderRowViewModel> _select;

    /// <summary>
    /// The row only shows the order and reports selection through the callback; it never changes
    /// the order itself.
    /// </summary>
    public VenueOrderRowViewModel(HistoryOrder order, Action<VenueOrderRowViewModel> select)
    {
        _select = select;
        Order = order;
    }

    public HistoryOrder Order { get; }

    public string NumberText => $"#{Order.OrderNumber}";

    /// <summary>Mesa si la hay, si no el cliente, si no el tipo.</summary>
    public string Title =>
        !string.IsNullOrEmpty(Order.TableName) ? AccountText.TableTitle(Order.TableName!)
        : !string.IsNullOrEmpty(Order.CustomerName) ? Order.CustomerName!
        : TypeText;

    /// <summary>
    /// CreatedAt is converted to local time first, so the time shown follows the terminal's time
    /// zone.
    /// </summary>
    public string TimeText => Order.CreatedAt.ToLocalTime().ToString("HH:mm", Spanish);

    /// <summary>Tipo de pedido: a domicilio, para llevar, mesa o mostrador.</summary>
    public string TypeText => Order.Type.ToUpperInvariant() switch
    {
        "DELIVERY" => "A domicilio",
        "PICKUP" => "Para llevar",
        "TABLE" => "Mesa",
        _ => "Mostrador",
    };

    /// <summary>
    /// De dónde entró el pedido; en el TPV, con el nombre del terminal si lo hay.
    /// </summary>
    public string ChannelText => Order.Channel switch
    {
        "ONLINE" => "Web / QR",
        "TPV_WEB" => "TPV web",
        "COMANDERO" => "Comandero",
        "WHATSAPP" => "WhatsApp",
        "POS" => Order.TerminalName is { Length: > 0 } terminal ? $"TPV · {terminal}" : "TPV",
        _ => Order.Channel,
    };

    /// <summary>
    /// Empty parts are dropped so no stray separators appear, e.g. "13:05 · TPV" when there is no
    /// user name.
    /// </summary>
    public string Subtitle => string.Join(" · ", new[]
    {
        TimeText,
        ChannelText,
        Order.TpvUserName,
    }.Where(t => !string.IsNullOrWhiteSpace(t)));

    /// <summary>Estado de negocio: cuenta la comanda (pago) aparte de la cocina.</summary>
    public string StatusText => Order.Status.ToUpperInvariant() switch
    {
        "PENDING_PAYMENT" or "PENDING" => "Sin cobrar",
        "PAID" => "Cobrado",
        "PREPARING" => Order.IsPaid ? "Cobrado · en cocina" : "En cocina",
        "READY" => Order.IsPaid ? "Cobrado · listo" : "Listo",
        "DELIVERING" => "En reparto",
        "DELIVERED" => "Entregado",
        "CANCELLED" => "Anulado",
        "REFUNDED" => IsRefund ? "Abono" : "Devuelto",
        _ => Order.Status,
    };

    public string PaymentText
    {
        get
        {
            // When payment methods are listed they win over IsPaid; a split payment shows as
            // "Efectivo + Tarjeta" and unknown codes show as "Otro".
            if (Order.PaymentMethods.Count > 0)
            {
                return string.Join(" + ", Order.PaymentMethods.Select(m => m switch
                {
                    "CASH" => "Efectivo",
                    "CARD" => "Tarjeta",
                    "ONLINE" => "Online",
                    _ => "Otro",
                }));
            }
            if (Order.IsPaid)
            {
                return "Cobrado";
            }
            return "Sin cobrar";
        }
    }

    /// <summary>Factura del pedido o null si no tiene.</summary>
    public string? InvoiceText => Order.Invoice is { } inv
        ? string.IsNullOrEmpty(inv.SubstitutedBy)
            ? $"{inv.Number} ({inv.AeatType})"
            : $"{inv.Number} → factura {inv.SubstitutedBy}"
        : null;

    /// <summary>
    /// TotalCents can be negative for a refund; the sign is passed on to Money unchanged.
    /// </summary>
    public string TotalText => Money.FromCents(Order.TotalCents).ToDisplayString();

    /// <summary>
    /// A negative total marks a credit note, which StatusText shows as "Abono" instead of
    /// "Devuelto".
    /// </summary>
    public bool IsRefund => Order.TotalCents < 0;

    /// <summary>
    /// Exact, case-sensitive match, unlike StatusText, which upper-cases the status first.
    /// </summary>
    public bool IsCancelled => Order.Status is "CANCELLED" or "REFUNDED";

    /// <summary>Sin cobrar pero activa.</summary>
    public bool IsUnpaid => !Order.IsPaid && !IsCancelled;

    /// <summary>
    /// Pedido hecho en este TPV.
    /// </summary>
    public bool IsThisTerminal => Order.IsThisTerminal;

    /// <summary>
    /// Tiene factura completa (F1/F3) o sustituida.
    /// </summary>
    public bool HasCompleteInvoice
    {
        get
        {
            HistoryOrderInvoice? inv = Order.Invoice;
            // A substituted invoice counts as complete whatever its AeatType.
            return inv is not null && (inv.SubstitutedBy is not null || inv.AeatType is "F1" or "F3");
        }
    }

    /// <summary>
    /// Pedido activo (ni anulado ni abono) con parte ya devuelta.
    /// </summary>
    public bool HasPartialRefund =>
        !IsCancelled && !IsRefund && (Order.RefundedCents > 0 || Order.Lines.Any(l => l.RefundedQuantity > 0));

    /// <summary>Líneas con cantidad positiva aún no devueltas del todo.</summary>
    public IReadOnlyList<HistoryOrderLine> RefundableLines =>
        Order.Lines.Where(l => l.Quantity > 0 && !l.IsFullyRefunded).ToList();

    /// <summary>
    /// Set by the owner; Select only reports the tap.
    /// </summary>
    [ObservableProperty]
    private bool _isSelected;

    [RelayCommand]
    private void Select() => _select(this);
}
