using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Data;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ElbeVio.Pos.Sync;

/// <summary>Immutable projection of the stock state for the UI.</summary>
public sealed record StockView(
    IReadOnlyDictionary<string, ProductStock> Products,
    DateTimeOffset? ProductsFetchedAt,
    IReadOnlyList<LowStockIngredient> LowStock,
    DateTimeOffset? LowStockFetchedAt)
{
    /// <summary>
    /// Shared instance for the state before any fetch: no products, no low-stock ingredients, and
    /// both fetch times null. The dictionary uses ordinal comparison, so product ids match
    /// case-sensitively, and For returns null for every id.
    /// </summary>
    public static readonly StockView Empty = new(
        new Dictionary<string, ProductStock>(StringComparer.Ordinal), null,
        Array.Empty<LowStockIngredient>(), null);

    /// <summary>Availability for a product — null when the product has
    /// no stock entry.</summary>
    public ProductStock? For(string? productId) =>
        productId is not null && Products.TryGetValue(productId, out var s) ? s : null;
}

/// <summary>Immutable projection of the engine state for the UI.</summary>
public sealed record SyncSnapshot(
    ConnectionState Connection,
    int PendingSales,
    int PendingCash,
    int RejectedSales,
    int RejectedCash,
    DateTimeOffset? LastSyncAt,
    TimeSpan? ClockOffset,
    bool ClockWarning,
    string? CatalogETag,
    DateTimeOffset? CatalogCheckedAt = null);

/// <summary>Knobs for pairing.</summary>
public sealed record PairingOptions
{
    /// <summary>
    /// When false, pairing is not allowed to override pending sync. AuthorizedBy records who
    /// allowed the override when this is set.
    /// </summary>
    public bool AllowPendingSync { get; init; }

    /// <summary>Who authorized the override.</summary>
    public string? AuthorizedBy { get; init; }
}
