namespace ElbeVio.Pos.App.Services;

/// <summary>Aggregate view of the catalog image store.</summary>
public sealed record CatalogImageStatus(
    int Stored,
    int Referenced,
    int Failed,
    bool IsRunning,
    DateTimeOffset? LastRun);
