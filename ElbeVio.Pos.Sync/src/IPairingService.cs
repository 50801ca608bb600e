using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Sync;

public interface IPairingService
{
    /// <summary>
    /// Pairing with no URL override, which uses the persisted server URL.
    /// </summary>
    Task<PairResponse> PairAsync(string pairingCode, CancellationToken ct = default);
    /// <summary>
    /// Pairs and/or changes the server URL. A non-null <c>options</c> takes priority over the
    /// persisted value — lets the cashier re-pair against a different URL by re-entering the
    /// 6-digit code (direction: pair-surface URL override). Null/empty options are treated as
    /// "no override" and fall through to the persisted URL (the IPosApiClient precedence still
    /// applies below that).
    /// </summary>
    Task<PairResponse> PairAsync(string pairingCode, PairingOptions? options, CancellationToken ct = default);
    /// <summary>
    /// Reports whether this site holds a pairing secret.
    /// </summary>
    Task<bool> IsPairedAsync(CancellationToken ct = default);
    /// <summary>
    /// Drops the pairing. performedBy names who did it.
    /// </summary>
    Task UnpairAsync(string performedBy, CancellationToken ct = default);
}
