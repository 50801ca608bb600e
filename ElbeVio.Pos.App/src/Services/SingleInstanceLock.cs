using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace ElbeVio.Pos.App.Services;

/// <summary>
/// Refuses a second POS on the same machine. The mutual exclusion is an exclusive file lock
/// (FileShare.None refuses the second open atomically); only the warning is Windows-specific.
/// </summary>
public sealed partial class SingleInstanceLock : IDisposable
{
    /// <summary>The lock file's name.</summary>
    public const string FileName = "pos.lock";

    // The stream holds the exclusive lock; closing it (or the process dying) releases it.
    private readonly FileStream _stream;

    private SingleInstanceLock(FileStream stream) => _stream = stream;

    /// <summary>Null when another process already holds the lock — the caller must exit.</summary>
    public static SingleInstanceLock? TryAcquire(string dataDirectory)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(dataDirectory);
        // The directory must exist first. Otherwise the open below throws
        // DirectoryNotFoundException, which is an IOException and would be reported as another
        // instance running.
        Directory.CreateDirectory(dataDirectory);
        try
        {
            // FileShare.None is the lock itself. The file is never written to, and OpenOrCreate
            // keeps a file left behind by an earlier run.
            var stream = new FileStream(Path.Combine(dataDirectory, FileName), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, 1, FileOptions.None);
            return new SingleInstanceLock(stream);
        }
        catch (IOException)
        {
            // Any IOException from the open is treated as another process holding the lock.
            return null;
        }
    }

    /// <summary>
    /// Closing the stream releases the lock for the next start.
    /// </summary>
    public void Dispose() => _stream.Dispose();

    /// <summary>Tells the customer why a second window or process won't open.</summary>
    public static void ShowAlreadyRunning()
    {
        const string message = "ElbeVio POS ya está abierto en este equipo.\n\nBusca su ventana en la barra de tareas (no se pueden abrir dos a la vez).";
        if (OperatingSystem.IsWindows())
        {
            // The dialog has no owner window, and MbSetForeground brings it in front of other
            // windows.
            NativeMethods.MessageBox(IntPtr.Zero, message, "ElbeVio POS", NativeMethods.MbOk | NativeMethods.MbIconInformation | NativeMethods.MbSetForeground);
            return;
        }
        // On other systems the message only goes to standard error.
        Console.Error.WriteLine(message);
    }

    [SupportedOSPlatform("windows")]
    private static partial class NativeMethods
    {
        public const uint MbOk = 0x0000_0000;
        public const uint MbIconInformation = 0x0000_0040;
        public const uint MbSetForeground = 0x0001_0000;

        [LibraryImport("user32.dll", EntryPoint = "MessageBoxW", StringMarshalling = StringMarshalling.Utf16)]
        public static partial int MessageBox(IntPtr hWnd, string text, string caption, uint type);
    }
}
