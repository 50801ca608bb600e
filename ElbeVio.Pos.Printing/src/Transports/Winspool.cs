using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using ElbeVio.Pos.Printing.Windows;

namespace ElbeVio.Pos.Printing.Transports;

/// <summary>
/// Llamadas al spooler de Windows (winspool.drv): abrir la cola, enviar un documento RAW,
/// listar las impresoras instaladas y leer los datos de su controlador.
/// Compila en cualquier sistema; solo se invoca en Windows.
/// </summary>
[SupportedOSPlatform("windows")]
internal static class Winspool
{
    private const string Dll = "winspool.drv";
    private const int PrinterEnumLocal = 0x2;
    private const int PrinterEnumConnections = 0x4;
    private const int ErrorInsufficientBuffer = 122;

    /// <summary>DOC_INFO_1: las cadenas las reserva y libera quien llama.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DocInfo1
    {
        public IntPtr DocName;
        public IntPtr OutputFile;
        public IntPtr Datatype;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct PrinterInfo4
    {
        public IntPtr PrinterName;
        public IntPtr ServerName;
        public int Attributes;
    }

    [DllImport(Dll, EntryPoint = "OpenPrinterW", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern bool OpenPrinter(string printerName, out IntPtr handle, IntPtr defaults);

    /// <summary>Devuelve el id del trabajo, o 0 si el spooler lo rechaza (GetLastError).</summary>
    [DllImport(Dll, EntryPoint = "StartDocPrinterW", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern int StartDocPrinter(IntPtr handle, int level, ref DocInfo1 docInfo);

    [DllImport(Dll, SetLastError = true)]
    public static extern bool StartPagePrinter(IntPtr handle);

    [DllImport(Dll, SetLastError = true)]
    public static extern bool WritePrinter(IntPtr handle, IntPtr bytes, int count, out int written);

    [DllImport(Dll, SetLastError = true)]
    public static extern bool EndPagePrinter(IntPtr handle);

    [DllImport(Dll, SetLastError = true)]
    public static extern bool EndDocPrinter(IntPtr handle);

    [DllImport(Dll, SetLastError = true)]
    public static extern bool ClosePrinter(IntPtr handle);

    [DllImport(Dll, EntryPoint = "EnumPrintersW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool EnumPrinters(int flags, string? name, int level, IntPtr buffer, int size, out int needed, out int returned);

    [DllImport(Dll, EntryPoint = "GetDefaultPrinterW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool GetDefaultPrinter(char[]? buffer, ref int size);

    [DllImport(Dll, EntryPoint = "GetPrinterW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool GetPrinter(IntPtr handle, int level, IntPtr buffer, int size, out int needed);

    [DllImport(Dll, EntryPoint = "GetPrinterDriverW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool GetPrinterDriver(IntPtr handle, string? environment, int level, IntPtr buffer, int size, out int needed);

    [DllImport(Dll, EntryPoint = "EnumPrintProcessorDatatypesW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool EnumPrintProcessorDatatypes(string? server, string processor, int level, IntPtr buffer, int size, out int needed, out int returned);

    /// <summary>El texto del último error de una llamada al spooler.</summary>
    public static string LastErrorMessage() => new Win32Exception(Marshal.GetLastPInvokeError()).Message;

    /// <summary>Las colas locales y las conectadas, por nombre.</summary>
    public static IReadOnlyList<string> ListPrinters()
    {
        var names = new List<string>();
        var ok = Query((IntPtr buffer, int size, out int needed, out int count) =>
            EnumPrinters(PrinterEnumLocal | PrinterEnumConnections, null, 4, buffer, size, out needed, out count),
            (buffer, count) =>
            {
                var step = Marshal.SizeOf<PrinterInfo4>();
                for (var i = 0; i < count; i++)
                {
                    var info = Marshal.PtrToStructure<PrinterInfo4>(buffer + i * step);
                    if (Marshal.PtrToStringUni(info.PrinterName) is { Length: > 0 } name) names.Add(name);
                }
            });
        return ok ? names : [];
    }

    /// <summary>La impresora predeterminada del usuario, o <c>null</c> si no hay.</summary>
    public static string? DefaultPrinterName()
    {
        var size = 0;
        GetDefaultPrinter(null, ref size);
        if (size <= 0) return null;
        var buffer = new char[size];
        return GetDefaultPrinter(buffer, ref size) ? new string(buffer, 0, Math.Max(0, size - 1)) : null;
    }

    /// <summary>
    /// Controlador, versión, procesador, tipos de datos y puerto de la cola (PRINTER_INFO_2 y DRIVER_INFO_2).
    /// <c>null</c> si la cola no se puede abrir. Los anchos de papel los completa quien llama.
    /// </summary>
    public static PrinterDriverInfo? GetDriverDetails(string printerName)
    {
        if (!OpenPrinter(printerName, out var handle, IntPtr.Zero)) return null;
        try
        {
            string? driver = null, port = null, processor = null, datatype = null;
            int? version = null;
            Query((IntPtr buffer, int size, out int needed, out int count) =>
                {
                    count = 1;
                    return GetPrinter(handle, 2, buffer, size, out needed);
                },
                (buffer, _) =>
                {
                    // PRINTER_INFO_2: pPortName, pDriverName, pPrintProcessor y pDatatype son los campos 3, 4, 9 y 10.
                    port = Field(buffer, 3);
                    driver = Field(buffer, 4);
                    processor = Field(buffer, 9);
                    datatype = Field(buffer, 10);
                });
            Query((IntPtr buffer, int size, out int needed, out int count) =>
                {
                    count = 1;
                    return GetPrinterDriver(handle, null, 2, buffer, size, out needed);
                },
                // DRIVER_INFO_2 empieza por cVersion.
                (buffer, _) => version = Marshal.ReadInt32(buffer));

            var datatypes = new List<string>();
            if (processor is { Length: > 0 } proc)
            {
                Query((IntPtr buffer, int size, out int needed, out int count) =>
                        EnumPrintProcessorDatatypes(null, proc, 1, buffer, size, out needed, out count),
                    (buffer, count) =>
                    {
                        for (var i = 0; i < count; i++)
                            if (Field(buffer, i) is { Length: > 0 } name) datatypes.Add(name);
                    });
            }

            return new PrinterDriverInfo(printerName, driver, version, processor, datatype, datatypes, port, null, null);
        }
        finally
        {
            ClosePrinter(handle);
        }
    }

    private delegate bool Call(IntPtr buffer, int size, out int needed, out int count);

    /// <summary>El patrón de dos llamadas del spooler: primero el tamaño, luego los datos en un búfer de ese tamaño.</summary>
    private static bool Query(Call call, Action<IntPtr, int> read)
    {
        call(IntPtr.Zero, 0, out var needed, out _);
        if (needed <= 0 || Marshal.GetLastPInvokeError() != ErrorInsufficientBuffer) return false;
        var buffer = Marshal.AllocHGlobal(needed);
        try
        {
            if (!call(buffer, needed, out _, out var count)) return false;
            read(buffer, count);
            return true;
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
        }
    }

    private static string? Field(IntPtr buffer, int index) =>
        Marshal.PtrToStringUni(Marshal.ReadIntPtr(buffer, index * IntPtr.Size));
}
