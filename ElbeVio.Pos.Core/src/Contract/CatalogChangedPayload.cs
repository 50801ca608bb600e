namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Payload of the `catalog.changed` SignalR event (contract §3.7).
/// Kiosk treats the event as a cache invalidation for the catalog
/// repo; it does not carry a delta — the repo pulls the full
/// catalog again from the canonical endpoint.
/// </summary>
public sealed record CatalogChangedPayload
{
    /// <summary>Optional version / etag the server attaches so a listening repo can decide whether to refetch.</summary>
    public string? Etag { get; init; }
}
