namespace ElbeVio.Pos.Core.Contract;

/// <summary>Alta de una ficha de cliente con sus datos fiscales (POST customers).</summary>
public sealed record CreateCustomerRequest
{
    public required string TpvUserId { get; init; }
    public required string ClientRequestId { get; init; }
    public required string Name { get; init; }
    public string? Phone { get; init; }
    public string? Email { get; init; }
    public string? FiscalName { get; init; }
    public string? FiscalNif { get; init; }
    public string? FiscalAddress { get; init; }
}

/// <summary>La ficha creada, o la que ya existía con ese NIF (<see cref="Existing"/>).</summary>
public sealed record CreateCustomerResponse
{
    public CustomerSearchResult? Customer { get; init; }
    public bool Existing { get; init; }
    public required DateTimeOffset ServerTime { get; init; }
}

/// <summary>Completa los datos fiscales de una ficha (PATCH customers/{id}).</summary>
public sealed record UpdateCustomerRequest
{
    public required string TpvUserId { get; init; }
    public string? FiscalName { get; init; }
    public string? FiscalNif { get; init; }
    public string? FiscalAddress { get; init; }
}

public sealed record UpdateCustomerResponse
{
    public CustomerSearchResult? Customer { get; init; }
    public required DateTimeOffset ServerTime { get; init; }
}

/// <summary>Detalle de un cambio de estado rechazado (422 UNPROCESSABLE): el motivo y la etapa actual del pedido.</summary>
public sealed record OrderStatusRejectionDetails
{
    public required string Reason { get; init; }
    public string? BoardStage { get; init; }
}
