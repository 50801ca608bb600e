namespace ElbeVio.Pos.Core.Contract;

/// <summary>Línea abierta para Quick Serve (merge por categoría en la UI cuando procede).</summary>
public sealed record OpenOrderLine
{
    public required string Id { get; init; }
    public string? ProductId { get; init; }
    public required string Name { get; init; }
    public required int Quantity { get; init; }
    /// <summary>
    /// Money is held as whole cents in a long, which avoids the rounding drift of fractional
    /// currency values.
    /// </summary>
    public required long UnitPriceCents { get; init; }
    public required double TaxRate { get; init; }
    public IReadOnlyList<OpenOrderLineModifier> Modifiers { get; init; } = Array.Empty<OpenOrderLineModifier>();
    public string? Notes { get; init; }
    /// <summary>
    /// The line total is carried as its own required value and is not computed from quantity, price
    /// or modifiers here.
    /// </summary>
    public required long TotalCents { get; init; }
    /// <summary>
    /// Lines that carry no round number fall into round 1.
    /// </summary>
    public int Round { get; init; } = 1;
    public int? Course { get; init; }
    public DateTimeOffset? FiredAt { get; init; }

    /// <summary>Marca local si se pulsó «enviar a cocina». El servidor KDS deriva estado del pedido (<c>kitchenStatus</c>, etc.).</summary>
    public DateTimeOffset? SentToKitchenAt { get; init; }

    /// <summary>Derivado del servidor: pedido con ronda/línea sin <see cref="KitchenRoundDocument.LastFireAt"/> ni completar.</summary>
    public bool SentToKitchen { get; init; }

    public DateTimeOffset? CreatedAt { get; init; }
}

public sealed record OpenOrderLineModifier
{
    public string? ModifierId { get; init; }
    public required string Name { get; init; }
    /// <summary>
    /// Required even when zero, so every modifier states its price explicitly.
    /// </summary>
    public required long PriceCents { get; init; }
}

public sealed record OpenOrderRound
{
    public required int Round { get; init; }
    public required DateTimeOffset CreatedAt { get; init; }
    public int LineCount { get; init; }

    /// <summary>Reservado (no rellenado por la API pública actual).</summary>
    public string KitchenStatus { get; init; } = "SENT";

    /// <summary>Reservado (no rellenado por la API pública actual).</summary>
    public IReadOnlyList<int> PendingCourses { get; init; } = Array.Empty<int>();
}
