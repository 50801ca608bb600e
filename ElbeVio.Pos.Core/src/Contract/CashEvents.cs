/*
 * Three concrete cash events; each adds one required payload to the CashEvent base and overrides
 * Type with a fixed kind.
 */
using System.Text.Json.Serialization;

namespace ElbeVio.Pos.Core.Contract;

public sealed record CashOpenEvent : CashEvent
{
    public required long OpeningCents { get; init; }

    /// <summary>
    /// System.Text.Json skips this property, so the kind follows from the concrete record type.
    /// </summary>
    [JsonIgnore]
    public override CashEventType Type => CashEventType.Open;
}

public sealed record CashMovementEvent : CashEvent
{
    public required CashMovement Movement { get; init; }

    [JsonIgnore]
    public override CashEventType Type => CashEventType.Movement;
}

public sealed record CashCloseEvent : CashEvent
{
    public required CashClose Close { get; init; }

    [JsonIgnore]
    public override CashEventType Type => CashEventType.Close;
}
