using ElbeVio.Pos.App.ViewModels;
using ElbeVio.Pos.Sync;

namespace ElbeVio.Pos.App.Services;

/// <summary>
/// Puente entre la pantalla y el directorio de clientes del sync: da al diálogo de
/// datos del receptor lo que necesita para buscar y crear clientes, y avisa al
/// cajero de cómo acabó el guardado.
/// </summary>
public sealed class InvoiceCustomerService
{
    private readonly ICustomerDirectory _directory;
    private readonly ISyncStatus _sync;
    private readonly TimeProvider _clock;
    private readonly IOverlayService _overlay;

    public InvoiceCustomerService(ICustomerDirectory directory, ISyncStatus sync, TimeProvider clock, IOverlayService overlay)
    {
        _directory = directory;
        _sync = sync;
        _clock = clock;
        _overlay = overlay;
    }

    /// <summary>El servidor contesta ahora mismo (<c>ConnectionState.Online</c>).</summary>
    public bool IsOnline => _sync.Current.Connection == ConnectionState.Online;

    /// <summary>
    /// Las opciones del diálogo del receptor para el empleado en curso, con los datos
    /// del cliente que ya traiga la cuenta.
    /// </summary>
    public InvoiceCustomerOptions Options(string? tpvUserId, TicketCustomer? customer)
        => new(_directory, IsOnline, _clock, tpvUserId, customer);

    /// <summary>
    /// Lo que el cajero tiene que saber tras cerrar el diálogo: el aviso del guardado,
    /// si lo hubo, o que la ficha que escribió es la de un cliente ya conocido
    /// —se usó esa en vez de crear otra.
    /// </summary>
    public void Report(InvoiceRecipientDialogViewModel dialog)
    {
        ArgumentNullException.ThrowIfNull(dialog);
        // A save warning takes precedence: when there is one, the existing-customer notice is not
        // shown.
        if (dialog.SaveWarning is { } warning)
        {
            _overlay.Toast(warning, ToastKind.Warning);
            return;
        }

        if (dialog.SavedExisting && dialog.SavedCustomer is { } saved)
        {
            // FiscalName is used only when Name is null; an empty Name is shown as empty.
            _overlay.Toast($"Ya había una ficha de este cliente ({saved.Name ?? saved.FiscalName}): se usa esa.", ToastKind.Info);
        }
    }
}
