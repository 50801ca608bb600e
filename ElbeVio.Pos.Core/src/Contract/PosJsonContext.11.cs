/*
 * Declares the System.Text.Json source-generation context for the POS contract types. At build
 * time the generator reads the attributes on this partial class and writes its other part, which
 * holds serialization metadata for each listed type and for the types reachable from their
 * members. Callers pass the context, or a type-info property reached through its generated Default
 * instance, to JsonSerializer. Request, response, change-notification, ping and error bodies are
 * then read and written from that metadata. The plain string lists at the end of the list can also
 * be (de)serialized on their own. A type that is neither listed nor reachable from a listed type
 * has no metadata in this context.
 */
using ElbeVio.Pos.Core.Contract;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace ElbeVio.Pos.Core.Contract
{
    // One options set applies to every listed type, so editing it changes the wire format of all
    // of them at once. Enums travel as member names, not numbers. Property names are camel-cased,
    // so a property named TotalAmount is written as "totalAmount". Properties holding null are
    // left out when writing, so a reader sees a missing key rather than an explicit null.
    // IsoDateTimeOffsetConverter is registered for the whole context.
    // AllowOutOfOrderMetadataProperties lets metadata properties such as "$type" appear anywhere
    // in an incoming object, not only first.
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(UseStringEnumConverter = true, PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull, Converters = new global::System.Type[] {typeof(global::ElbeVio.Pos.Core.Contract.IsoDateTimeOffsetConverter)}, AllowOutOfOrderMetadataProperties = true)]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.Sale))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.SalesBatchRequest))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.SalesBatchResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.SaleResult))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.SaleLookupResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.CashEvent))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.CashBatchRequest))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.CashBatchResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.CashResult))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.ZReport))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.PairRequest))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.PairResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.CatalogResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.HeartbeatRequest))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.HeartbeatResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.OpenOrdersResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.OpenOrder))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.OpenAccountRequest))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.OpenAccountResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.AddRoundRequest))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.AddRoundResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.RemoveLineRequest))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.RemoveLineResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.FireCourseRequest))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.FireCourseResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.MoveAccountRequest))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.MoveAccountResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.UpdateAccountRequest))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.AccountResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.PreBillRequest))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.PreBillResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.PreBill))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.AccountConflictDetails))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.UpdateOrderStatusRequest))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.UpdateOrderStatusResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.OrderStatusRejectionDetails))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.DeliveryInput))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.CancelOrderRequest))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.CancelOrderResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.CancelOrderLineRequest))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.CancelOrderLineResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.OrderTicketResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.OrderTicket))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.InvoiceOrderRequest))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.InvoiceOrderResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.OrderHistoryResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.CustomerSearchResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.CreateCustomerRequest))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.CreateCustomerResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.UpdateCustomerRequest))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.UpdateCustomerResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.LowStockResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.ProductStockResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.OrdersChangedPayload))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.CatalogChangedPayload))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.PingPayload))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.PosErrorBody))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ElbeVio.Pos.Core.Contract.ItemError))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::System.Collections.Generic.IReadOnlyList<string>))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::System.Collections.Generic.List<string>))]
    public sealed partial class PosJsonContext : JsonSerializerContext
    {
    }
}
