namespace ElbeVio.Pos.Printing.Transports;

/// <summary>Transporte de bytes hacia la impresora.</summary>
public interface IPrinterTransport
{
	/// <summary>
	/// Text that names where the bytes go.
	/// </summary>
	string Description { get; }

	/// <summary>
	/// Sends the finished job over this transport.
	/// </summary>
	Task SendAsync(PrintJob job, CancellationToken ct = default);
}
