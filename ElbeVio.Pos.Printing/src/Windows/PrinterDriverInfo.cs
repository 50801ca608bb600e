using System;
using System.Collections.Generic;
using System.Globalization;

namespace ElbeVio.Pos.Printing.Windows;

/// <summary>
/// What a Windows printer declares about itself at the spooler / driver level: the datatypes it
/// accepts, the driver generation, its port and the paper widths the driver reports.
/// </summary>
/// <param name="DriverVersion">3 = classic driver; 4 = XPS-based driver.</param>
/// <param name="Datatypes">RAW / TEXT / XPS_PASS / etc. Empty when they could not be read.</param>
/// <param name="PaperWidthMm">Paper width reported by the driver. Null if the driver didn't report it.</param>
/// <param name="PrintableWidthMm">
/// Printable width reported by the driver. Null if the driver didn't report it.
/// </param>
public sealed record PrinterDriverInfo(
    string  PrinterName,
    string? DriverName,
    int?    DriverVersion,
    string? PrintProcessor,
    string? DefaultDatatype,
    IReadOnlyList<string> Datatypes,
    string? PortName,
    double? PaperWidthMm,
    double? PrintableWidthMm)
{
    /// <summary>
    /// Driver version 4 is the XPS-based generation; any other value, including null, reads as not
    /// v4.
    /// </summary>
    public bool IsV4Driver => DriverVersion == 4;

    /// <summary>True only if a RAW variant is actually advertised. False when the list is
    /// empty (nothing could be read), so callers don't mistake "didn't answer" for a fact.</summary>
    public bool? AcceptsRaw => Datatypes.Count == 0
        ? null
        : Datatypes.Any(d => d.StartsWith("RAW", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Label/value pairs for the driver panel; the first three rows are always present, with "—" or
    /// a "could not read" text standing in for missing values.
    /// </summary>
    public IReadOnlyList<(string Label, string Value)> Rows()
    {
        var rows = new List<(string, string)>
        {
            ("Controlador", DriverName ?? "—"),
            ("Tipo de controlador", DriverVersion switch
            {
                3 => "v3 (clásico)",
                4 => "v4 (XPS)",
                _  => DriverVersion is int v ? "v" + v.ToString(CultureInfo.InvariantCulture) : "—",
            }),
            ("Datos que admite",
             Datatypes.Count == 0 ? "No se pudieron consultar" : string.Join(", ", Datatypes)),
        };

        // Port and paper rows are added only when the driver reported them, so the list has three
        // to five rows.
        if (!string.IsNullOrWhiteSpace(PortName))
            rows.Add(("Puerto", PortName!));

        if (PaperWidthMm is double paper)
        {
            // Widths are rounded to whole millimetres with the invariant culture, e.g. 79.5 and
            // 72.1 give "80 mm (imprimible 72 mm)".
            rows.Add(("Papel del controlador",
                PrintableWidthMm is double printable
                    ? $"{paper.ToString("0", CultureInfo.InvariantCulture)} mm " +
                      $"(imprimible {printable.ToString("0", CultureInfo.InvariantCulture)} mm)"
                    : $"{paper.ToString("0", CultureInfo.InvariantCulture)} mm"));
        }
        return rows;
    }
}

/// <summary>Outside Windows: there is no driver to print through and nothing to read from it.</summary>
public sealed class UnsupportedWindowsGraphicsPrinter : IWindowsGraphicsPrinter, IPrinterDiagnostics
{
    /// <summary>
    /// Throws rather than returning a faulted task, so the failure surfaces at the call itself.
    /// </summary>
    public Task PrintAsync(string printerName, Rendering.TicketImage image, string jobName, CancellationToken ct = default) =>
        throw new Transports.PrinterTransportException("El controlador de Windows solo está disponible en Windows.");

    /// <summary>
    /// Null means "no driver to ask", which callers must keep apart from an empty datatype list.
    /// </summary>
    public PrinterDriverInfo? GetDriverInfo(string printerName) => null;
}
