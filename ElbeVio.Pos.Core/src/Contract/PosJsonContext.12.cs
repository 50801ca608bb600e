/*
 * Supplies source-generated System.Text.Json metadata for the point-of-sale contract types, so
 * they are serialized and deserialized without runtime reflection. It covers sales, cash events, Z
 * reports, pairing, catalog, heartbeat, open orders and accounts, customers, stock, push payloads,
 * error bodies and plain string lists. Callers pass the generated type info, such as
 * PosJsonContext.Default.Sale, to JsonSerializer. Any type missing from the attribute list has no
 * metadata here, and serializing it through this context throws at runtime.
 */
using ElbeVio.Pos.Core.Contract;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ElbeVio.Pos.Core.Contract;

// These options apply to every listed type. Properties are written in camelCase, and null
// properties are left out when writing. Enums are read and written as their names, not as numbers.
// Metadata properties such as a type discriminator may come after ordinary properties when
// reading. IsoDateTimeOffsetConverter is registered once for the whole context, so it takes part
// in (de)serializing every type that has a value it converts.
[JsonSourceGenerationOptions(
    PropertyNamingPolicy         = JsonKnownNamingPolicy.CamelCase,
    DefaultIgnoreCondition       = JsonIgnoreCondition.WhenWritingNull,
    UseStringEnumConverter       = true,
    AllowOutOfOrderMetadataProperties = true,
    Converters = [typeof(IsoDateTimeOffsetConverter)]
)]
[JsonSerializable(typeof(Sale))]
[JsonSerializable(typeof(SalesBatchRequest))]
[JsonSerializable(typeof(SalesBatchResponse))]
[JsonSerializable(typeof(SaleResult))]
[JsonSerializable(typeof(SaleLookupResponse))]
[JsonSerializable(typeof(CashEvent))]
[JsonSerializable(typeof(CashBatchRequest))]
[JsonSerializable(typeof(CashBatchResponse))]
[JsonSerializable(typeof(CashResult))]
[JsonSerializable(typeof(ZReport))]
[JsonSerializable(typeof(PairRequest))]
[JsonSerializable(typeof(PairResponse))]
[JsonSerializable(typeof(CatalogResponse))]
[JsonSerializable(typeof(HeartbeatRequest))]
[JsonSerializable(typeof(HeartbeatResponse))]
[JsonSerializable(typeof(OpenOrdersResponse))]
[JsonSerializable(typeof(OpenOrder))]
[JsonSerializable(typeof(OpenAccountRequest))]
[JsonSerializable(typeof(OpenAccountResponse))]
[JsonSerializable(typeof(AddRoundRequest))]
[JsonSerializable(typeof(AddRoundResponse))]
[JsonSerializable(typeof(RemoveLineRequest))]
[JsonSerializable(typeof(RemoveLineResponse))]
[JsonSerializable(typeof(FireCourseRequest))]
[JsonSerializable(typeof(FireCourseResponse))]
[JsonSerializable(typeof(MoveAccountRequest))]
[JsonSerializable(typeof(MoveAccountResponse))]
[JsonSerializable(typeof(UpdateAccountRequest))]
[JsonSerializable(typeof(AccountResponse))]
[JsonSerializable(typeof(PreBillRequest))]
[JsonSerializable(typeof(PreBillResponse))]
[JsonSerializable(typeof(PreBill))]
[JsonSerializable(typeof(AccountConflictDetails))]
[JsonSerializable(typeof(UpdateOrderStatusRequest))]
[JsonSerializable(typeof(UpdateOrderStatusResponse))]
[JsonSerializable(typeof(OrderStatusRejectionDetails))]
[JsonSerializable(typeof(DeliveryInput))]
[JsonSerializable(typeof(CancelOrderRequest))]
[JsonSerializable(typeof(CancelOrderResponse))]
[JsonSerializable(typeof(CancelOrderLineRequest))]
[JsonSerializable(typeof(CancelOrderLineResponse))]
[JsonSerializable(typeof(OrderTicketResponse))]
[JsonSerializable(typeof(OrderTicket))]
[JsonSerializable(typeof(InvoiceOrderRequest))]
[JsonSerializable(typeof(InvoiceOrderResponse))]
[JsonSerializable(typeof(OrderHistoryResponse))]
[JsonSerializable(typeof(CustomerSearchResponse))]
[JsonSerializable(typeof(CreateCustomerRequest))]
[JsonSerializable(typeof(CreateCustomerResponse))]
[JsonSerializable(typeof(UpdateCustomerRequest))]
[JsonSerializable(typeof(UpdateCustomerResponse))]
[JsonSerializable(typeof(LowStockResponse))]
[JsonSerializable(typeof(ProductStockResponse))]
[JsonSerializable(typeof(OrdersChangedPayload))]
[JsonSerializable(typeof(CatalogChangedPayload))]
[JsonSerializable(typeof(PingPayload))]
[JsonSerializable(typeof(PosErrorBody))]
[JsonSerializable(typeof(ItemError))]
[JsonSerializable(typeof(IReadOnlyList<string>))]
[JsonSerializable(typeof(List<string>))]
public sealed partial class PosJsonContext : JsonSerializerContext
{
}
