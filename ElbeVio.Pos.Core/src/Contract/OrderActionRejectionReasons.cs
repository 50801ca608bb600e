namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Opaque rejection tokens for <see cref="OrderActionResponse.RejectionReasonCode"/>. Same
/// convention as <see cref="StableCustomerResponse.RejectionReasonCode"/> /
/// <see cref="CustomerRejectionReasons"/>; Spanish messages stay human-readable only.
/// </summary>
public static class OrderActionRejectionReasons
{
    /// <summary>
    /// Opaque tokens; clients branch on these, never on the Spanish message, so strings must stay
    /// fixed.
    /// </summary>
    public const string TerminalSale = "TERMINAL_SALE";
    public const string NotPaid = "NOT_PAID";
    public const string PartialQuantity = "PARTIAL_QUANTITY";
    /// <summary>
    /// Same string as OrderStatusRejectionReasons.OnlinePaymentPending, but in a separate
    /// vocabulary.
    /// </summary>
    public const string OnlinePaymentPending = "ONLINE_PAYMENT_PENDING";
    public const string NotDelivery = "NOT_DELIVERY";
    public const string DeliveryDataRequired = "DELIVERY_DATA_REQUIRED";
    public const string InvoiceInvalid = "INVOICE_INVALID";
}
