using System.Net.Sockets;

namespace ElbeVio.Pos.Printing.Transports;

/// <summary>
/// Raw printing over TCP (port 9100, the usual for ESC/POS printers). Sends the entire job, shuts down the
/// sending and closes. Errors are normalized to <see cref="PrinterTransportException"/>.
/// </summary>
public sealed class NetworkTransport : IPrinterTransport
{
    private readonly string _host;
    private readonly int _port;
    private readonly TimeSpan _timeout;

    public const int DefaultPort = 9100;

    public NetworkTransport(string host, int port, TimeSpan timeout)
    {
        _host = host;
        _port = port;
        _timeout = timeout;
    }

    public string Description => $"Red {_host}:{_port}";

    public async Task SendAsync(PrintJob job, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(job);
        // Linked source: the timeout and the caller's token both cancel, and the catch below tells
        // them apart.
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        cts.CancelAfter(_timeout);
        try
        {
            // The socket send timeout matches the overall timeout, in milliseconds.
            using var client = new TcpClient { NoDelay = true, SendTimeout = (int)_timeout.TotalMilliseconds };
            await client.ConnectAsync(_host, _port, cts.Token).ConfigureAwait(false);
            var stream = client.GetStream();
            await stream.WriteAsync(job.Data, cts.Token).ConfigureAwait(false);
            await stream.FlushAsync(cts.Token).ConfigureAwait(false);
            // We finished the write: the printer has all the bytes, we can close cleanly.
            client.Client.Shutdown(SocketShutdown.Send);
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            // Only a cancellation caused by our own timeout becomes a transport error; a caller
            // cancellation is rethrown as is.
            throw new PrinterTransportException($"La impresora {_host}:{_port} no responde (tiempo agotado).");
        }
        catch (SocketException ex)
        {
            // Refused connections and unresolvable hosts arrive here.
            throw new PrinterTransportException($"No se puede conectar con la impresora {_host}:{_port}: {ex.Message}", ex);
        }
        catch (IOException ex)
        {
            throw new PrinterTransportException($"Error enviando a la impresora {_host}:{_port}: {ex.Message}", ex);
        }
    }
}
