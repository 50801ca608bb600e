using System.Text.Json.Serialization;

namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// POJO espejo de <c>POSHeartbeat</c> (backoffice).
/// </summary>
public sealed record HeartbeatRequest
{
    /// <summary>→ JSON field 'appVersion'.</summary>
    public required string AppVersion { get; init; }
    public required HeartbeatPending Pending { get; init; }
    /// <summary>
    /// → JSON field 'lastInvoice' (objeto o null; null es válido — p.ej. la app
    /// aún no ha emitido ninguna factura). NO se omite por nulo.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public HeartbeatLastInvoice? LastInvoice { get; init; }
    /// <summary>
    /// Required, so every heartbeat must carry the printer status even when no printer problem
    /// exists.
    /// </summary>
    public required HeartbeatPrinter Printer { get; init; }
    /// <summary>→ JSON field 'clockOffsetMs'.</summary>
    public long? ClockOffsetMs { get; init; }
}

/// <summary>POJO espejo del objeto pending del POSHeartbeat.</summary>
public sealed record HeartbeatPending
{
    /// <summary>
    /// Counts of items not yet sent to head office; zero means nothing is pending.
    /// </summary>
    public required int Sales { get; init; }
    public required int Cash { get; init; }
}

/// <summary>POJO espejo del objeto lastInvoice del POSHeartbeat.</summary>
public sealed record HeartbeatLastInvoice
{
    public required string Series { get; init; }
    public required int Sequence { get; init; }
}

/// <summary>POJO espejo del objeto printer del POSHeartbeat.</summary>
public sealed record HeartbeatPrinter
{
    public required bool Ok { get; init; }
    /// <summary>
    /// May be null, for example when the printer reports no problem.
    /// </summary>
    public string? Message { get; init; }
}
