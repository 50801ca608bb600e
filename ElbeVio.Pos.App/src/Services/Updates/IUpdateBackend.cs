namespace ElbeVio.Pos.App.Services.Updates;

/// <summary>El motor de actualizaciones (la implementación es <see cref="VelopackUpdateBackend"/>).</summary>
public interface IUpdateBackend
{
    bool IsInstalled { get; }

    string? InstalledVersion { get; }

    UpdateCandidate? GetPending(UpdateFeed feed);

    Task<UpdateCandidate?> CheckAsync(UpdateFeed feed, CancellationToken ct);

    Task DownloadAsync(UpdateFeed feed, UpdateCandidate candidate, Action<int>? progress, CancellationToken ct);

    void ApplyAfterExit(UpdateFeed feed, UpdateCandidate candidate, bool silent, bool restart);
}

/// <summary>Cierra la aplicación (la implementación es <see cref="AvaloniaAppLifetime"/>).</summary>
public interface IAppLifetime
{
    void RequestShutdown();
}
