using System.Globalization;
using System.Text;

namespace ElbeVio.Pos.Printing.Transports;

/// <summary>
/// Virtual printer: each job is written to a timestamped file in a folder, as raw bytes (.bin), a .txt
/// preview and, if <see cref="PrintJob.Png"/> is set, the ticket as an image (.png) — that's how you
/// check the settings and commands when there's no printer plugged in.
/// The clock is injected.
/// </summary>
public sealed class FileTransport : IPrinterTransport
{
    private readonly TimeProvider _clock;
    /// <summary>
    /// Shared by every instance, so two transports writing in the same millisecond still get
    /// different names.
    /// </summary>
    private static int _counter;

    public FileTransport(string directory, TimeProvider? clock = null)
    {
        _clock = clock ?? TimeProvider.System;
        Directory = directory;
    }

    public string Directory { get; }
    public string Description => "Archivo " + Directory;
    public string? LastPath { get; private set; }

    public async Task SendAsync(PrintJob job, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(job);
        try
        {
            // Created on every job so a folder deleted while the app runs comes back instead of
            // failing the write.
            System.IO.Directory.CreateDirectory(Directory);
            var stamp  = _clock.GetLocalNow().ToString("yyyyMMdd-HHmmss-fff", CultureInfo.InvariantCulture);
            // Only the last three digits are kept (1234 becomes 234); with the millisecond stamp
            // that keeps names distinct unless over 1000 jobs land in the same millisecond.
            var seq    = Interlocked.Increment(ref _counter) % 1000;
            var name   = $"{stamp}-{seq:000}-{Sanitize(job.Name)}";
            var basePath = Path.Combine(Directory, name);

            // The .bin is written first; if a later write fails, the files already written stay on
            // disk and LastPath keeps the previous job.
            await File.WriteAllBytesAsync(basePath + ".bin", job.Data, ct).ConfigureAwait(false);
            await File.WriteAllTextAsync(basePath + ".txt", job.PreviewText, new UTF8Encoding(false), ct)
                      .ConfigureAwait(false);
            var png = job.Png;
            if (png is { Length: > 0 })
                await File.WriteAllBytesAsync(basePath + ".png", png, ct).ConfigureAwait(false);
            LastPath = basePath;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Only file-system errors are wrapped; cancellation and other exceptions pass through
            // unchanged.
            throw new PrinterTransportException($"No se puede escribir en {Directory}: " + ex.Message, ex);
        }
    }

    /// <summary>Only [A-Za-z0-9_-] characters survive: the job name doesn't end up in the path.</summary>
    internal static string Sanitize(string name)
    {
        var sb = new StringBuilder(name.Length);
        foreach (var c in name)
            sb.Append(char.IsAsciiLetterOrDigit(c) || c is '-' or '_' ? c : '_');
        var s = sb.ToString();
        // Capped at 60 characters; a name with no characters at all becomes "trabajo".
        return s.Length == 0 ? "trabajo" : s[..Math.Min(s.Length, 60)];
    }
}
