namespace ElbeVio.Pos.Printing.Transports;

/// <summary>
/// What leaves the app toward the printer: ESC/POS raw bytes, a text preview and, optionally,
/// the ticket as a PNG image.
/// </summary>
public sealed record PrintJob(string Name, byte[] Data, string PreviewText)
{
    /// <summary>Bitmap PNG of the ticket; null when not rendered.</summary>
    public byte[]? Png { get; init; }
}

public interface IPrinterTransport
{
    /// <summary>Human-readable description of the target (for logs and the UI).</summary>
    string Description { get; }

    /// <summary>
    /// Completes once the bytes have left the app; implementations report failures as
    /// PrinterTransportException.
    /// </summary>
    Task SendAsync(PrintJob job, CancellationToken ct = default);
}

public interface IPrinterTransportFactory
{
    /// <summary>Builds the transport configured in <paramref name="settings"/>.</summary>
    /// <exception cref="PrinterTransportException">
    /// The configuration is invalid (e.g. network mode without an address).
    /// </exception>
    IPrinterTransport Create(PrinterSettings settings);
}

/// <summary>A failure sending to the printer (unreachable, write error, invalid path...).</summary>
public sealed class PrinterTransportException : Exception
{
    /// <summary>
    /// Every failure in the transports is raised as this type, so callers catch a single exception
    /// for any target.
    /// </summary>
    public PrinterTransportException() { }
    public PrinterTransportException(string message) : base(message) { }
    public PrinterTransportException(string message, Exception innerException) : base(message, innerException) { }
}
