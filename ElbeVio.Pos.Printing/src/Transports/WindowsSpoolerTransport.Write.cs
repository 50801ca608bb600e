using System.Runtime.InteropServices;

namespace ElbeVio.Pos.Printing.Transports;

public sealed partial class WindowsSpoolerTransport
{
    /// <summary>
    /// Escribe el trabajo entero en la página abierta: WritePrinter puede aceptar menos bytes de los
    /// pedidos, así que se repite con el resto hasta acabar.
    /// </summary>
    private void WriteAll(IntPtr handle, byte[] data)
    {
        var pinned = GCHandle.Alloc(data, GCHandleType.Pinned);
        try
        {
            var start = pinned.AddrOfPinnedObject();
            for (var offset = 0; offset < data.Length;)
            {
                if (!Winspool.WritePrinter(handle, start + offset, data.Length - offset, out var written) || written <= 0)
                    throw new PrinterTransportException($"Error enviando a \"{_printerName}\": {Winspool.LastErrorMessage()}");
                offset += written;
            }
        }
        finally
        {
            pinned.Free();
        }
    }
}
