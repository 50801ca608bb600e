using ElbeVio.Pos.Printing;
using ElbeVio.Pos.Sync;

namespace ElbeVio.Pos.App.Services;

/// <summary>Estado de las impresoras para el informe de salud.</summary>
public sealed class PrinterHealthBridge(IPrinterStatusProvider status) : IPrinterHealth
{
    /// <summary>
    /// Current is read twice; if the provider replaces its state between the reads, AnyOk and Message
    /// could come from different updates.
    /// </summary>
    public (bool AnyOk, string Message) Current => (status.Current.Ok, status.Current.Message);
}
