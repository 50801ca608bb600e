using System.Text.Json;
using ElbeVio.Pos.Printing.Transports;

namespace ElbeVio.Pos.Printing;

/// <summary>
/// Persists the chef printer configuration to
/// <c>{PrintingOptions.DataDirectory}/{PrintingOptions.SettingsFileName}</c> as JSON, using the
/// printing assembly's source-generated <see cref="PrintingJsonContext"/> (no reflection).
/// Thread-safe (concurrent <see cref="GetAsync"/> / <see cref="SaveAsync"/>
/// are serialized by an internal <see cref="SemaphoreSlim"/>); the instance is meant to back a singleton service.
/// A missing or corrupt/unreadable file yields built-in defaults — this never throws for that.
/// </summary>
public sealed class JsonPrinterSettingsStore : IPrinterSettingsStore
{
    private readonly PrintingOptions _options;
    private readonly Func<string> _defaultWindowsPrinter;
    private readonly SemaphoreSlim _gate = new(1, 1);
    private PrinterSettings? _cached;

    public JsonPrinterSettingsStore(PrintingOptions options)
        : this(options, PrinterDiscovery.DefaultWindowsPrinter)
    {
    }

    /// <summary>Test-seam overload: supplies the Windows default-printer name without a real <see cref="PrinterDiscovery"/> call.</summary>
    internal JsonPrinterSettingsStore(PrintingOptions options, Func<string> defaultWindowsPrinter)
    {
        ArgumentNullException.ThrowIfNull(options);
        _options = options;
        _defaultWindowsPrinter = defaultWindowsPrinter;
    }

    /// <summary>The exact settings file path: <c>{DataDirectory}/{SettingsFileName}</c>.</summary>
    public string FilePath => Path.Combine(_options.DataDirectory, _options.SettingsFileName);

    /// <summary>The default output directory for file jobs: <see cref="PrintingOptions.DefaultFileDirectory"/> when set, else <c>{DataDirectory}/prints</c>.</summary>
    public static string DefaultFileDirectory(PrintingOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        return !string.IsNullOrWhiteSpace(options.DefaultFileDirectory)
            ? options.DefaultFileDirectory!
            : Path.Combine(options.DataDirectory, "prints");
    }

    /// <summary>The conventional first-run configuration: WindowsSpooler on the OS default printer (File transport otherwise), 9100, 80mm, auto-cut + cash drawer on.</summary>
    public PrinterSettings CreateDefaults()
    {
        // The default-printer delegate is only invoked on Windows.
        return OperatingSystem.IsWindows()
            ? new PrinterSettings(
                PrinterTransportKind.WindowsSpooler, _defaultWindowsPrinter(), null, NetworkTransport.DefaultPort,
                DefaultFileDirectory(_options), PaperWidth.Mm80, true, true)
            : new PrinterSettings(
                PrinterTransportKind.File, null, null, NetworkTransport.DefaultPort,
                DefaultFileDirectory(_options), PaperWidth.Mm80, true, true);
    }

    /// <inheritdoc />
    public async Task<PrinterSettings> GetAsync(CancellationToken ct = default)
    {
        // WaitAsync stays outside the try so that a cancelled wait, which never acquired the gate,
        // does not release it.
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            if (_cached is not null)
                return _cached;

            var loaded = await LoadAsync(ct).ConfigureAwait(false);
            // Defaults are cached but not written to disk, so later calls return this same
            // instance without rereading the file until SaveAsync runs.
            _cached = loaded ?? CreateDefaults();
            return _cached;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <inheritdoc />
    public async Task SaveAsync(PrinterSettings s, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(s);

        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // The directory must exist before File.Create; this call does nothing when it already
            // exists.
            Directory.CreateDirectory(_options.DataDirectory);

            var tmp = FilePath + ".tmp";
            await using (var stream = File.Create(tmp))
                await JsonSerializer.SerializeAsync(stream, s, PrintingJsonContext.Default.PrinterSettings, ct).ConfigureAwait(false);

            // The temp file is fully written and closed by the block above before this move, so
            // the settings file is only ever replaced as a whole and a failed write leaves the
            // previous file in place.
            File.Move(tmp, FilePath, overwrite: true);
            // The cache is updated only after the move succeeds; if serialization or the move
            // throws, GetAsync keeps returning the previous settings.
            _cached = s;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>Reads + deserializes the file, or null when it's missing/empty/malformed — surfaces as defaults, never throws. Also validates enums and the port, rebinding a known-good value rather than caching corrupt state.</summary>
    private async Task<PrinterSettings?> LoadAsync(CancellationToken ct)
    {
        if (!File.Exists(FilePath))
            return null;

        PrinterSettings? loaded;
        // Only these exceptions become defaults; cancellation and any other exception still
        // propagate to the caller.
        try
        {
            await using var stream = File.OpenRead(FilePath);
            loaded = await JsonSerializer.DeserializeAsync(stream, PrintingJsonContext.Default.PrinterSettings, ct)
                .ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException or NotSupportedException)
        {
            return null; // corrupt/unreadable file => built-in defaults
        }

        // An unknown Kind or Paper has no safe substitute, so the whole file is discarded, while
        // Mode and Port below are repaired in place.
        if (loaded is null
            || !Enum.IsDefined(loaded.Kind)
            || !Enum.IsDefined(loaded.Paper))
        {
            return null;
        }

        // An unknown PrintMode value falls back to the common default rather than caching corrupt state.
        if (!Enum.IsDefined(loaded.Mode))
            loaded = loaded with { Mode = PrintMode.EscPosText };

        // An out-of-range port falls back to the default ESC/POS port.
        return loaded.Port is > 0 and <= 65535 ? loaded : loaded with { Port = NetworkTransport.DefaultPort };
    }
}
