/*
 * Defines the request and response shapes for point-of-sale account calls, plus a write-only JSON
 * converter for account updates. UpdateAccountRequest wraps editable fields in FieldChange so each
 * one can be left out, set to a value, or cleared to null. The converter writes only the fields
 * that are present and emits an explicit JSON null for a present wrapper whose Value is null. The
 * remaining records only carry data.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// The attribute makes every System.Text.Json call on this type go through the converter below, so
/// property names and null handling follow its Write method.
/// </summary>
[JsonConverter(typeof(UpdateAccountRequestConverter))]
public sealed record UpdateAccountRequest
{
    public required string TpvUserId { get; init; }
    public required string ExpectedVersion { get; init; }
    public FieldChange<int?>? Guests { get; init; }
    public FieldChange<string?>? Notes { get; init; }
    public FieldChange<string?>? CustomerId { get; init; }
    public FieldChange<string?>? CustomerName { get; init; }
    public bool? BillRequested { get; init; }
    public double? DiscountPercent { get; init; }
    public AccountCustomerPatch? Customer { get; init; }
    public DeliveryInput? Delivery { get; init; }

    /// <summary>
    /// TpvUserId and ExpectedVersion do not count as changes. A non-null Customer counts only when
    /// its own HasChanges is true, which matches the condition the converter uses before writing
    /// the customer object.
    /// </summary>
    public bool HasChanges =>
        Guests is not null
        || Notes is not null
        || CustomerId is not null
        || CustomerName is not null
        || BillRequested.HasValue
        || DiscountPercent.HasValue
        || Customer?.HasChanges == true
        || Delivery is not null;
}

public sealed class UpdateAccountRequestConverter : JsonConverter<UpdateAccountRequest>
{
    /// <summary>
    /// Reading always throws, so deserializing this type fails.
    /// </summary>
    public override UpdateAccountRequest Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options) =>
        throw new NotSupportedException("UpdateAccountRequest solo se envia.");

    public override void Write(Utf8JsonWriter writer, UpdateAccountRequest value, JsonSerializerOptions options)
    {
        ArgumentNullException.ThrowIfNull(writer);
        ArgumentNullException.ThrowIfNull(value);

        writer.WriteStartObject();
        writer.WriteString("tpvUserId", value.TpvUserId);
        writer.WriteString("expectedVersion", value.ExpectedVersion);
        // Guests can be in one of three states. A null wrapper omits the key, a wrapper with a
        // null Value writes "guests": null, and a wrapper holding 4 writes "guests": 4.
        if (value.Guests is { } guests)
        {
            if (guests.Value is { } guestCount)
            {
                writer.WriteNumber("guests", guestCount);
            }
            else
            {
                writer.WriteNull("guests");
            }
        }
        WriteText(writer, "notes", value.Notes);
        WriteText(writer, "customerId", value.CustomerId);
        WriteText(writer, "customerName", value.CustomerName);
        if (value.BillRequested is { } billRequested)
        {
            writer.WriteBoolean("billRequested", billRequested);
        }
        if (value.DiscountPercent is { } discountPercent)
        {
            writer.WriteNumber("discountPercent", discountPercent);
        }
        var customer = value.Customer;
        // A Customer patch without changes is left out entirely, even when the Customer object is
        // not null.
        if (customer?.HasChanges == true)
        {
            writer.WriteStartObject("customer");
            WriteText(writer, "customerId", customer.CustomerId);
            WriteText(writer, "name", customer.Name);
            WriteText(writer, "phone", customer.Phone);
            WriteText(writer, "email", customer.Email);
            writer.WriteEndObject();
        }
        if (value.Delivery is { } delivery)
        {
            writer.WriteStartObject("delivery");
            // Address is always written. The other delivery fields go through WriteOptional, so
            // they can be omitted but never sent as null.
            writer.WriteString("address", delivery.Address);
            WriteOptional(writer, "postalCode", delivery.PostalCode);
            WriteOptional(writer, "city", delivery.City);
            WriteOptional(writer, "province", delivery.Province);
            WriteOptional(writer, "notes", delivery.Notes);
            writer.WriteEndObject();
        }
        writer.WriteEndObject();
    }

    /// <summary>
    /// Skips null, empty and whitespace-only values. For example, a City of " " writes no city key.
    /// </summary>
    private static void WriteOptional(Utf8JsonWriter writer, string name, string? value)
    {
        if (!string.IsNullOrWhiteSpace(value))
        {
            writer.WriteString(name, value);
        }
    }

    /// <summary>
    /// A null change omits the key, and a change holding a null Value writes an explicit JSON null
    /// so the field can be cleared.
    /// </summary>
    private static void WriteText(Utf8JsonWriter writer, string name, FieldChange<string?>? change)
    {
        if (change is null)
        {
            return;
        }

        if (change.Value is null)
        {
            writer.WriteNull(name);
            return;
        }

        writer.WriteString(name, change.Value);
    }
}

public sealed record PreBillRequest
{
    public required string TpvUserId { get; init; }
    public required string ExpectedVersion { get; init; }
}

public sealed record AccountResponse
{
    public required OpenOrder Account { get; init; }
    public required DateTimeOffset ServerTime { get; init; }
}

public sealed record OpenAccountResponse
{
    public required OpenOrder Account { get; init; }
    public bool Merged { get; init; }
    public bool Duplicate { get; init; }
    /// <summary>
    /// Round is nullable here, while AddRoundResponse.Round is a plain int that stays 0 when the
    /// JSON has no round key.
    /// </summary>
    public int? Round { get; init; }
    public required DateTimeOffset ServerTime { get; init; }
}

public sealed record AddRoundResponse
{
    public required OpenOrder Account { get; init; }
    public bool Duplicate { get; init; }
    public int Round { get; init; }
    public required DateTimeOffset ServerTime { get; init; }
}

public sealed record RemovedLine
{
    public required string ItemId { get; init; }
    public int Quantity { get; init; }
    public int RemainingQuantity { get; init; }
    public bool WasSentToKitchen { get; init; }
}
