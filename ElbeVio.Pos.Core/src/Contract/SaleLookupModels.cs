using System;
using System.Collections.Generic;

namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Wraps a sale result together with the server clock reading, so the client can compare against
/// server time rather than its own.
/// </summary>
public sealed record SaleLookupResponse
{
    public required SaleResult Result { get; init; }
    public required DateTimeOffset ServerTime { get; init; }
}

/// <summary>
/// Body für HTTP-Error-Responses (409 stale-since, 502/422 SQL-Fehler).
/// </summary>
public sealed record PosErrorBody
{
    public required ItemError Error { get; init; }
}

public sealed record LowStockIngredient
{
    public required string Id { get; init; }
    public required string Name { get; init; }
    /// <summary>
    /// Defaults to an empty string, so a report without a unit still yields a non-null value.
    /// </summary>
    public string Unit { get; init; } = string.Empty;
    public double StockQuantity { get; init; }
    public double LowStockAlert { get; init; }
}

public sealed record LowStockResponse
{
    /// <summary>
    /// Starts as an empty array, so an absent list reads as zero items instead of null.
    /// </summary>
    public IReadOnlyList<LowStockIngredient> Ingredients { get; init; }
        = Array.Empty<LowStockIngredient>();
    public DateTimeOffset ServerTime { get; init; }
}

/// <summary>
/// Aktueller Lagerstand eines abverkauften Produkts — vom POS nach einem
/// Verkauf abgerufen, um die sofortige Sperrung bei Null (AutoOutOfStock)
/// auf allen Bediengeraeten anzuziehen.
/// </summary>
public sealed record ProductStock
{
    public required string ProductId { get; init; }
    public double StockQuantity { get; init; }
    /// <summary>
    /// Nullable here, unlike the ingredient record: a product may have no alert threshold at all.
    /// </summary>
    public double? LowStockAlert { get; init; }
}

public sealed record ProductStockResponse
{
    public IReadOnlyList<ProductStock> Products { get; init; }
        = Array.Empty<ProductStock>();
    public DateTimeOffset ServerTime { get; init; }
}
