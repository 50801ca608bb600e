using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ElbeVio.Pos.Core.Contract;

/// <summary>
/// The wire json context. All PosClient request/response types are declared
/// here through source generation, so each generated converter is correct
/// under Native AOT and trimming.
/// </summary>
[JsonSourceGenerationOptions(
    // PropertyNamingPolicy, DefaultIgnoreCondition, UseStringEnumConverter
    // and AllowOutOfOrderMetadataProperties live on the context-level
    // [JsonSourceGenerationOptions] and propagate into the generated
    // JsonSerializerOptions.
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    UseStringEnumConverter = true,
    AllowOutOfOrderMetadataProperties = true,
    Converters = new[] { typeof(IsoDateTimeOffsetConverter) }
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
public sealed partial class PosJsonContext : JsonSerializerContext { }
