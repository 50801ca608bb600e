namespace ElbeVio.Pos.App.Services;

/// <summary>Outcome of one pull + GC pass over the product and category image bytes.</summary>
public sealed record CatalogImageSyncResult(
    int Referenced,
    int Downloaded,
    int AlreadyStored,
    int Failed,
    int Skipped,
    int Deleted);
