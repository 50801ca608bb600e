using System.Text.Json;
using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Sync;

public sealed class PosApiException : Exception
{
    /// <summary>
    /// NETWORK_ERROR and TIMEOUT are also matched as literals in OrderActionMessages.Describe.
    /// Renaming a constant here does not change those strings.
    /// </summary>
    public const string NetworkError = "NETWORK_ERROR";
    public const string Timeout = "TIMEOUT";
    public const string BadResponse = "BAD_RESPONSE";
    public const string NotPaired = "DEVICE_NOT_PAIRED";
    public const string PendingSyncBeforeRepair = "PENDING_SYNC_BEFORE_REPAIR";
    public const string ChargeUnconfirmed = "CHARGE_UNCONFIRMED";
    public const string ClientOutdated = "CLIENT_OUTDATED";

    public PosApiException(string code, string message, int? status = null, bool retryable = false, Exception? innerException = null)
        : base(message, innerException)
    {
        Code = code;
        Status = status;
        Retryable = retryable;
    }

    /// <summary>
    /// Constructors without a code default to BadResponse and are not retryable.
    /// </summary>
    public PosApiException()
        : this(BadResponse, "Error de la API POS")
    {
    }

    public PosApiException(string message)
        : this(BadResponse, message)
    {
    }

    public PosApiException(string message, Exception innerException)
        : this(BadResponse, message, innerException: innerException)
    {
    }

    public string Code { get; }

    public int? Status { get; }

    public bool Retryable { get; }

    // Error envelope details as sent by the server.
    public JsonElement? Details { get; init; }

    public string? SaleId { get; init; }

    public string? InvoiceNumber { get; init; }

    /// <summary>Typed conflict details.</summary>
    public AccountConflictDetails? Conflict { get; init; }

    /// <summary>Typed rejection details.</summary>
    public OrderStatusRejectionDetails? StatusRejection { get; init; }

    /// <summary>The reason inside whichever typed detail is present, for differentiated local messages.</summary>
    public string? RejectionReason =>
        Conflict?.Reason ?? StatusRejection?.Reason ?? DetailString("reason");

    // A mutating request may have reached the server when the connection failed or timed out;
    // the action must not be repeated blind. Rate-limit rejections are different: the action
    // was not applied.
    public bool IsUncertain => Retryable && Code != "RATE_LIMITED";

    public TimeSpan? RetryAfter { get; init; }

    public bool IsDeviceRevoked => Code == "DEVICE_REVOKED";

    /// <summary>The server (or the local version lock) refuses this app version.</summary>
    public bool IsVersionIncompatible => Code == ClientOutdated;

    /// <summary>The minimum version the server asks for, from <c>details.requiredVersion</c> when sent.</summary>
    public string? RequiredVersion => DetailString("requiredVersion");

    private string? DetailString(string name) =>
        Details is { ValueKind: JsonValueKind.Object } d
            && d.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String
        ? value.GetString()
        : null;

    /// <summary>
    /// Covers all 5xx, 408 and 429. For example, 503 is retryable and 404 is not. 429 stays
    /// retryable but is excluded from IsUncertain, because the action was not applied.
    /// </summary>
    public static bool IsRetryableStatus(int status) => status is >= 500 or 408 or 429;
}
