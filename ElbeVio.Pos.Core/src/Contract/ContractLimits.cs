namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// Batch and per-document limits shared across sync operation contracts.
/// </summary>
public static class ContractLimits
{
    /// <summary>Maximum number of items in a sales sync batch.</summary>
    public const int SalesBatchMax = 50;

    /// <summary>Maximum number of items in a cash sync batch.</summary>
    public const int CashBatchMax = 100;

    /// <summary>
    /// Maximum acceptable absolute skew in milliseconds between the device clock and the
    /// remote clock for <c>OfflineSaleRequest.SaleAt</c> (see
    /// <see cref="SaleWarningCodes.ClockSkew"/>) and <c>CashEventRequest.EventAt</c>.
    /// </summary>
    public const long ClockSkewMaxMs = 60000;

    /// <summary>
    /// Age threshold in milliseconds after which a synced sale or cash event is flagged as
    /// late via a warning (<see cref="SaleWarningCodes.LateSync"/>/
    /// <see cref="CashWarningCodes.LateSync"/>) rather than hard-failing validation.
    /// </summary>
    public const long LateSyncThresholdMs = 86400000;

    /// <summary>
    /// Maximum allowed difference, in cents, between a sale's expected total recalculated
    /// from its <c>TaxBreakdown</c> entries and the device-reported total (EARS-011).
    /// </summary>
    public const long TaxBreakdownToleranceCents = 1;

    /// <summary>
    /// Safety bound (not practical) for monetary amount fields; requests exceeding it
    /// hard-fail with <c>VALIDATION_ERROR</c>.
    /// </summary>
    public const long MaxAbsCents = 100_000_000;

    /// <summary>
    /// Per-sale ceiling on <see cref="OfflineSaleRequest.Lines"/> — DoS guard against a
    /// payload that passes the batch limits but carries pathologically many lines.
    /// </summary>
    public const int MaxSaleLines = 500;

    /// <summary>
    /// Per-line ceiling on <see cref="OfflineSaleLine.Modifiers"/> — DoS guard against a
    /// payload that passes the batch limits but carries pathologically many modifiers.
    /// </summary>
    public const int MaxLineModifiers = 50;

    /// <summary>
    /// Per-sale ceiling on split-payment entries.
    /// </summary>
    public const int MaxPayments = 20;

    /// <summary>
    /// Per-sale ceiling on tax-breakdown entries.
    /// </summary>
    public const int MaxTaxBreakdownEntries = 20;

    /// <summary>
    /// Per-line ceiling on quantity.
    /// </summary>
    public const int MaxLineQuantity = 10_000;

    /// <summary>
    /// Maximum length of the optional <see cref="CashEventRequest.Notes"/> field on a close
    /// event (EARS-012). Longer values hard-fail with <c>VALIDATION_ERROR</c>.
    /// </summary>
    public const int CashCloseNotesMax = 500;
}
