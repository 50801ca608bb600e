/*
 * Turns printer settings into a transport by their kind, throwing PrinterTransportException when
 * the settings cannot work. The Windows spooler needs Windows and a printer name. Network needs a
 * host. Any other kind writes to files, in the configured folder or in a default one derived from
 * the options.
 */
namespace ElbeVio.Pos.Printing.Transports;

/// <summary>
/// Builds the transport from configuration (file / IP / Windows driver). The default file directory
/// comes from <see cref="PrintingOptions"/>; the Windows spooler is only available on Windows.
/// </summary>
public sealed class PrinterTransportFactory : IPrinterTransportFactory
{
    /// <summary>
    /// Supplies the network timeout and the default file folder.
    /// </summary>
    private readonly PrintingOptions _options;

    public PrinterTransportFactory(PrintingOptions options) => _options = options;

    public IPrinterTransport Create(PrinterSettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);
        // Arms are tried in order, so each guarded arm must stay above the plain arm for its kind.
        // A port of 0 or less becomes 9100, and the host is trimmed.
        return settings.Kind switch
        {
            PrinterTransportKind.WindowsSpooler when !OperatingSystem.IsWindows() =>
                throw new PrinterTransportException("La cola de impresion de Windows solo esta disponible en Windows."),
            PrinterTransportKind.WindowsSpooler when string.IsNullOrWhiteSpace(settings.WindowsPrinterName) =>
                throw new PrinterTransportException("No hay impresora de Windows seleccionada."),
            PrinterTransportKind.WindowsSpooler =>
                new WindowsSpoolerTransport(settings.WindowsPrinterName!),
            PrinterTransportKind.Network when string.IsNullOrWhiteSpace(settings.Host) =>
                throw new PrinterTransportException("Falta la direccion IP de la impresora de red."),
            PrinterTransportKind.Network => new NetworkTransport(
                settings.Host!.Trim(),
                settings.Port > 0 ? settings.Port : NetworkTransport.DefaultPort,
                _options.NetworkTimeout),
            _ => new FileTransport(
                string.IsNullOrWhiteSpace(settings.FileDirectory)
                    ? JsonPrinterSettingsStore.DefaultFileDirectory(_options)
                    : settings.FileDirectory!),
        };
    }
}
