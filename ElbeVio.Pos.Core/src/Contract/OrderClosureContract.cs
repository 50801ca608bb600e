namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Payload for the invoice-order endpoint. The TPV closes a paid order and asks for an invoice:
/// the resulting invoice is immediately scannable in VERI*FACTU (compliant path), and the
/// client's requestId lets the facturadora correlate it to its VERI*FACTU queue task.
/// </summary>
public sealed record InvoiceOrderRequest
{
    /// <summary>The TPV closing/invoicing (gathers and pays the sales).</summary>
    public required string TpvUserId { get; init; }

    /// <summary>Client idempotency key echoed back as ClienteSolicitudId.</summary>
    public required string ClientRequestId { get; init; }

    /// <summary>Recipient (nonempresarial). An empty recipient is rejected upstream (EmptyRecipient).</summary>
    public required InvoiceRecipientInput Recipient { get; init; }

    /// <summary>Optional customer (customerId => invoice to the existing customer).</summary>
    public string? CustomerId { get; init; }
}

/// <summary>The recipient to print on the invoice.</summary>
public sealed record InvoiceRecipientInput
{
    public required string Name { get; init; }
    public required string Nif { get; init; }
    public required string Address { get; init; }
    /// <summary>
    /// PostalCode, City and Country are optional here. IssuedInvoiceRecipient keeps only Name, Nif
    /// and Address, so these three do not reach the issued recipient record.
    /// </summary>
    public string? PostalCode { get; init; }
    public string? City { get; init; }
    public string? Country { get; init; }
}

/// <summary>The recipient as printed on an issued invoice.</summary>
public sealed record IssuedInvoiceRecipient
{
    /// <summary>
    /// Holds only the required fields of InvoiceRecipientInput.
    /// </summary>
    public required string Name { get; init; }
    public required string Nif { get; init; }
    public required string Address { get; init; }
}
