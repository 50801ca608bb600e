/*
 * Batch contract for syncing cash events: the request carries events, and the response returns
 * per-event results keyed by EventId, plus the server clock.
 */
namespace ElbeVio.Pos.Core.Contract;

public sealed record CashBatchRequest
{
    public required IReadOnlyList<CashEvent> Events { get; init; }
}

public sealed record CashResult
{
    public required string EventId { get; init; }

    public required BatchItemStatus Status { get; init; }

    public string? SessionId { get; init; }

    public IReadOnlyList<string>? Warnings { get; init; }

    /* Status ∈ { error_retryable, error_permanent } */
    public ItemError? Error { get; init; }
}

public sealed record CashBatchResponse
{
    public required IReadOnlyList<CashResult> Results { get; init; }

    /// <summary>
    /// Carries its UTC offset.
    /// </summary>
    public required DateTimeOffset ServerTime { get; init; }
}
