using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace ElbeVio.Pos.Printing.Transports;

/// <summary>
/// Sends the ESC/POS job through the Windows spooler to a printer installed with a driver (USB, or
/// network via its IP).
///
/// Datatype: RAW first; drivers that refuse RAW with ERROR_INVALID_DATATYPE (1804), such as XPS-based
/// ones, get the same bytes submitted as XPS_PASS instead.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed partial class WindowsSpoolerTransport : IPrinterTransport
{
    private readonly string _printerName;

    public WindowsSpoolerTransport(string printerName)
    {
        // Checked here as well as in the factory, so constructing it directly off Windows also
        // fails early.
        if (!OperatingSystem.IsWindows())
            throw new PlatformNotSupportedException("La cola de impresion de Windows solo existe en Windows.");
        ArgumentException.ThrowIfNullOrWhiteSpace(printerName);
        _printerName = printerName;
    }

    public string Description => "Windows \"" + _printerName + "\"";

    public Task SendAsync(PrintJob job, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(job);
        // The spooler calls block, so they run on the thread pool; the token is checked only
        // before the work starts.
        return Task.Run(() => Send(job), ct);
    }

    private void Send(PrintJob job)
    {
        if (!Winspool.OpenPrinter(_printerName, out var handle, IntPtr.Zero))
            throw new PrinterTransportException($"No se puede abrir la impresora \"{_printerName}\": {Winspool.LastErrorMessage()}");
        try
        {
            // 1804 is ERROR_INVALID_DATATYPE: only that code triggers the XPS_PASS retry; any
            // other error fails straight away.
            if (!TryStartDoc(handle, job.Name, "RAW", out var error))
            {
                if (error != 1804 || !TryStartDoc(handle, job.Name, "XPS_PASS", out error))
                    throw new PrinterTransportException($"La impresora \"{_printerName}\" no acepta el trabajo: {new Win32Exception(error).Message}");
            }
            try
            {
                // EndDocPrinter and ClosePrinter still run from the finally blocks when the page
                // cannot start.
                if (!Winspool.StartPagePrinter(handle))
                    throw new PrinterTransportException($"Error al iniciar la pagina en \"{_printerName}\": {Winspool.LastErrorMessage()}");
                WriteAll(handle, job.Data);
                Winspool.EndPagePrinter(handle);
            }
            finally
            {
                // The document is closed even when a write throws, so the spooler does not keep a
                // half-open job.
                Winspool.EndDocPrinter(handle);
            }
        }
        finally
        {
            Winspool.ClosePrinter(handle);
        }
    }

    /// <summary>
    /// Opens the spool document with the given datatype; <see cref="Winspool.StartDocPrinter"/> returns 0
    /// (with <paramref name="error"/> = the GetLastError code) when the driver doesn't accept it.
    /// </summary>
    private static bool TryStartDoc(IntPtr handle, string? name, string datatype, out int error)
    {
        // A blank job name gives "ElbeVio POS"; otherwise the name is prefixed with "ElbeVio ".
        var docName = Marshal.StringToHGlobalUni(string.IsNullOrWhiteSpace(name) ? "ElbeVio POS" : "ElbeVio " + name);
        var dataPtr = Marshal.StringToHGlobalUni(datatype);
        try
        {
            var doc = new Winspool.DocInfo1 { DocName = docName, OutputFile = IntPtr.Zero, Datatype = dataPtr };
            var start = Winspool.StartDocPrinter(handle, 1, ref doc);
            // Read right after the call, before anything else can overwrite the last error code.
            error = start == 0 ? Marshal.GetLastPInvokeError() : 0;
            return start != 0;
        }
        finally 
        {
            // Both unmanaged strings are freed whether StartDocPrinter succeeds or not.
            Marshal.FreeHGlobal(docName); Marshal.FreeHGlobal(dataPtr); 
        }
    }
}
