// Stand-in for a network receipt printer: listens for raw TCP print jobs (ESC/POS, as the Network
// transport sends them) and saves each connection's bytes to its own file. Not a printer.
// Usage: dotnet run --project stubs/PrinterListener -- [--port 9100] [--dir <folder>]
using System.Globalization;
using System.Net;
using System.Net.Sockets;

namespace ElbeVio.Pos.Stubs;

public static class Program
{
    public static async Task Main(string[] args)
    {
        string? Option(string name) => Array.IndexOf(args, name) is var i and >= 0 && i + 1 < args.Length ? args[i + 1] : null;
        var port = int.Parse(Option("--port") ?? "9100", CultureInfo.InvariantCulture);
        var folder = Path.GetFullPath(Option("--dir") ?? "printer-jobs");
        Directory.CreateDirectory(folder);

        using var stop = new CancellationTokenSource();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Cancel(); };
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"Impresora de pruebas en 127.0.0.1:{port}; los trabajos se guardan en {folder}");
        var jobs = 0;
        try
        {
            while (true)
            {
                var client = await listener.AcceptTcpClientAsync(stop.Token);
                _ = SaveAsync(client, folder, Interlocked.Increment(ref jobs));
            }
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            listener.Stop();
        }
    }

    /// <summary>Reads the connection to its end (the till shuts its side down after the job) and writes it out.</summary>
    private static async Task SaveAsync(TcpClient client, string folder, int job)
    {
        using (client)
        {
            var path = Path.Combine(folder, $"{DateTime.Now:yyyyMMdd-HHmmss-fff}-{job:000}.bin");
            try
            {
                await using var stream = client.GetStream();
                await using var file = File.Create(path);
                await stream.CopyToAsync(file);
                Console.WriteLine($"Trabajo {job}: {file.Length} bytes → {path}");
            }
            catch (IOException ex)
            {
                Console.WriteLine($"Trabajo {job} cortado: {ex.Message}");
            }
        }
    }
}
