/*
 * Defines the records that shape the JSON bodies for sales, cash events, pairing, catalog,
 * heartbeat, table accounts, order status and management, customers and inventory. Every
 * positional record maps each property to a camelCase JSON name through JsonPropertyName, so
 * renaming a C# property does not change the wire format. Money travels as strings (Total, Amount,
 * ServerTotal and the like), never as a numeric type. Most write requests carry an IdempotencyKey.
 * The two batch flows, sales and cash, return one result per item that echoes that key.
 */
using System.Text.Json.Serialization;

namespace ElbeVio.Pos.Core.Contract;

#region Sales

/// <summary>
/// One closed or open ticket inside a sales batch. Total is a string amount, OpenedAt and ClosedAt
/// may each be null, and IdempotencyKey is what lets the matching SaleResult be paired back to this
/// sale.
/// </summary>
public sealed record Sale(
	[property: JsonPropertyName("idempotencyKey")] string IdempotencyKey,
	[property: JsonPropertyName("ticketNumber")] string TicketNumber,
	[property: JsonPropertyName("openedAt")] DateTimeOffset? OpenedAt,
	[property: JsonPropertyName("closedAt")] DateTimeOffset? ClosedAt,
	[property: JsonPropertyName("total")] string Total,
	[property: JsonPropertyName("paymentMethod")] PaymentMethod PaymentMethod);

/// <summary>
/// StoreId applies to the whole list, so every Sale in one request belongs to a single store. An
/// empty Sales list is still a valid shape here.
/// </summary>
public sealed record SalesBatchRequest(
	[property: JsonPropertyName("storeId")] string StoreId,
	[property: JsonPropertyName("sales")] IReadOnlyList<Sale> Sales);

/// <summary>
/// Results are paired with sent sales through IdempotencyKey, the only field SaleResult shares with
/// Sale. ServerTime is the server's clock at the moment of the response.
/// </summary>
public sealed record SalesBatchResponse(
	[property: JsonPropertyName("serverTime")] DateTimeOffset ServerTime,
	[property: JsonPropertyName("results")] IReadOnlyList<SaleResult> Results);

/// <summary>
/// Status is a free string, not an enum, so any value the server sends deserializes. Id, Error and
/// Message are all nullable, so a reader must not assume any of them is present for a given status.
/// </summary>
public sealed record SaleResult(
	[property: JsonPropertyName("idempotencyKey")] string IdempotencyKey,
	[property: JsonPropertyName("status")] string Status,
	[property: JsonPropertyName("id")] string? Id,
	[property: JsonPropertyName("error")] string? Error,
	[property: JsonPropertyName("message")] string? Message);

/// <summary>
/// Unlike SaleResult, Id and ReceivedAt are non-nullable here. A lookup response therefore always
/// describes a sale that was received.
/// </summary>
public sealed record SaleLookupResponse(
	[property: JsonPropertyName("status")] string Status,
	[property: JsonPropertyName("id")] string Id,
	[property: JsonPropertyName("receivedAt")] DateTimeOffset ReceivedAt);

#endregion

#region Cash

/// <summary>
/// A cash movement other than a sale total. PaymentMethod and SaleId are nullable, so an event need
/// not be tied to a sale or method. As in Sale, the timestamp is a full DateTimeOffset, while
/// ScheduledFor is date-only.
/// </summary>
public sealed record CashEvent(
	[property: JsonPropertyName("idempotencyKey")] string IdempotencyKey,
	[property: JsonPropertyName("type")] string Type,
	[property: JsonPropertyName("occurredAt")] DateTimeOffset OccurredAt,
	[property: JsonPropertyName("amount")] string Amount,
	[property: JsonPropertyName("paymentMethod")] PaymentMethod? PaymentMethod,
	[property: JsonPropertyName("saleId")] string? SaleId,
	[property: JsonPropertyName("scheduledFor")] DateOnly? ScheduledFor,
	[property: JsonPropertyName("reason")] string? Reason,
	[property: JsonPropertyName("notes")] string? Notes);

/// <summary>
/// Mirrors SalesBatchRequest for cash events: one StoreId for the whole Events list.
/// </summary>
public sealed record CashBatchRequest(
	[property: JsonPropertyName("storeId")] string StoreId,
	[property: JsonPropertyName("events")] IReadOnlyList<CashEvent> Events);

/// <summary>
/// Same shape as SalesBatchResponse, but typed to CashResult. Pair each result to a CashEvent by
/// IdempotencyKey.
/// </summary>
public sealed record CashBatchResponse(
	[property: JsonPropertyName("serverTime")] DateTimeOffset ServerTime,
	[property: JsonPropertyName("results")] IReadOnlyList<CashResult> Results);

/// <summary>
/// Field-for-field identical to SaleResult, yet a separate type. A change to one does not carry
/// over to the other.
/// </summary>
public sealed record CashResult(
	[property: JsonPropertyName("idempotencyKey")] string IdempotencyKey,
	[property: JsonPropertyName("status")] string Status,
	[property: JsonPropertyName("id")] string? Id,
	[property: JsonPropertyName("error")] string? Error,
	[property: JsonPropertyName("message")] string? Message);

/// <summary>
/// ReportDate is a nullable DateOnly, so it carries no time of day. GrossAmount is a string amount
/// and SaleCount a plain int.
/// </summary>
public sealed record ZReport(
	[property: JsonPropertyName("reportDate")] DateOnly? ReportDate,
	[property: JsonPropertyName("grossAmount")] string GrossAmount,
	[property: JsonPropertyName("saleCount")] int SaleCount);

#endregion

#region Pairing / catalog

/// <summary>
/// FcmToken and ApnsToken default to null, so a caller can build a request with neither, with one,
/// or with both.
/// </summary>
public sealed record PairRequest(
	[property: JsonPropertyName("code")] string Code,
	[property: JsonPropertyName("deviceId")] string DeviceId,
	[property: JsonPropertyName("appVersion")] string AppVersion,
	[property: JsonPropertyName("platform")] string Platform,
	[property: JsonPropertyName("fcmToken")] string? FcmToken = null,
	[property: JsonPropertyName("apnsToken")] string? ApnsToken = null);

/// <summary>
/// Carries the Token and StoreId granted by pairing. StoreId has the same string type as the
/// StoreId that batch, heartbeat and invoice requests send.
/// </summary>
public sealed record PairResponse(
	[property: JsonPropertyName("token")] string Token,
	[property: JsonPropertyName("storeId")] string StoreId,
	[property: JsonPropertyName("storeName")] string StoreName);

/// <summary>
/// Each of the three collections is a plain array, not a list.
/// </summary>
public sealed record CatalogResponse(
	[property: JsonPropertyName("products")] CatalogProduct[] Products,
	[property: JsonPropertyName("rawMaterials")] CatalogRawMaterial[] RawMaterials,
	[property: JsonPropertyName("combos")] CatalogCombo[] Combos);

#endregion

#region Heartbeat

/// <param name="ClockDriftMs">Device minus server, milliseconds. Positive = device is ahead.</param>
/// <param name="OutboxPending">Sales + cash events written to the local outbox but not yet
/// acknowledged. 0 is the only value that means "drained".</param>
public sealed record HeartbeatRequest(
	[property: JsonPropertyName("storeId")] string StoreId,
	[property: JsonPropertyName("outboxPending")] int OutboxPending,
	[property: JsonPropertyName("clockDriftMs")] int ClockDriftMs,
	[property: JsonPropertyName("appState")] string AppState);

/// <summary>
/// ServerTime is the value a ClockDriftMs reading is taken against. For example, a device clock 750
/// ms later than it gives +750. Being an int, ClockDriftMs can hold about ±24.8 days (2,147,483,647
/// ms).
/// </summary>
public sealed record HeartbeatResponse(
	[property: JsonPropertyName("serverTime")] DateTimeOffset ServerTime);

/// <summary>
/// Orders is an array of OpenOrder, the same element type that OrderHistoryResponse uses.
/// </summary>
public sealed record OpenOrdersResponse(
	[property: JsonPropertyName("orders")] OpenOrder[] Orders);

/// <summary>
/// CreatedAt is always present, while ScheduledAt, DisplayId and DeliveryNote may be null. Source,
/// Channel and Status are free strings.
/// </summary>
public sealed record OpenOrder(
	[property: JsonPropertyName("id")] string Id,
	[property: JsonPropertyName("source")] string Source,
	[property: JsonPropertyName("channel")] string Channel,
	[property: JsonPropertyName("displayId")] string? DisplayId,
	[property: JsonPropertyName("status")] string Status,
	[property: JsonPropertyName("deliveryNote")] string? DeliveryNote,
	[property: JsonPropertyName("scheduledAt")] DateTimeOffset? ScheduledAt,
	[property: JsonPropertyName("createdAt")] DateTimeOffset CreatedAt);

/// <summary>
/// Kind is a string, and TableId, CustomerId and CustomerName are each nullable, so this shape
/// alone does not enforce which fields a given kind needs. TpvUserId defaults to null.
/// </summary>
public sealed record OpenAccountRequest(
	[property: JsonPropertyName("idempotencyKey")] string IdempotencyKey,
	[property: JsonPropertyName("kind")] string Kind,
	[property: JsonPropertyName("tableId")] string? TableId,
	[property: JsonPropertyName("customerId")] string? CustomerId,
	[property: JsonPropertyName("customerName")] string? CustomerName,
	[property: JsonPropertyName("notes")] string? Notes,
	[property: JsonPropertyName("tpvUserId")] string? TpvUserId = null);

/// <summary>
/// Table and CustomerName default to null, so a response without them still binds.
/// </summary>
public sealed record OpenAccountResponse(
	[property: JsonPropertyName("orderId")] string OrderId,
	[property: JsonPropertyName("kind")] string Kind,
	[property: JsonPropertyName("status")] string Status,
	[property: JsonPropertyName("table")] string? Table = null,
	[property: JsonPropertyName("customerName")] string? CustomerName = null);

/// <summary>
/// FireCourse is a plain int set per round. Lines is an array of AddRoundLine, each either a
/// product line or a manual amount.
/// </summary>
public sealed record AddRoundRequest(
	[property: JsonPropertyName("idempotencyKey")] string IdempotencyKey,
	[property: JsonPropertyName("fireCourse")] int FireCourse,
	[property: JsonPropertyName("lines")] AddRoundLine[] Lines,
	[property: JsonPropertyName("tpvUserId")] string? TpvUserId = null);

/// <summary>
/// Either a catalog product (<see cref="ProductId"/>) or an amount-only charge
/// (<see cref="ManualAmount"/>).
/// </summary>
public sealed record AddRoundLine(
	[property: JsonPropertyName("productId")] string? ProductId,
	[property: JsonPropertyName("quantity")] int Quantity,
	[property: JsonPropertyName("notes")] string? Notes,
	[property: JsonPropertyName("selectedAttributeOptionIds")] string[]? SelectedAttributeOptionIds,
	[property: JsonPropertyName("childSelections")] ChildSelection[]? ChildSelections,
	[property: JsonPropertyName("tray")] string? Tray,
	[property: JsonPropertyName("manualAmount")] string? ManualAmount = null);

/// <summary>
/// ChildOptionIds defaults to null and IsSingle to false, so a caller building the record sets only
/// ChildProductId and OptionId unless it needs more.
/// </summary>
public sealed record ChildSelection(
	[property: JsonPropertyName("childProductId")] string ChildProductId,
	[property: JsonPropertyName("optionId")] string OptionId,
	[property: JsonPropertyName("childOptionIds")] string[]? ChildOptionIds = null,
	[property: JsonPropertyName("isSingle")] bool IsSingle = false);

/// <summary>
/// ServerTotal is a string amount computed on the far side after the round is added. RoundId names
/// the round just created.
/// </summary>
public sealed record AddRoundResponse(
	[property: JsonPropertyName("roundId")] string RoundId,
	[property: JsonPropertyName("serverTotal")] string ServerTotal,
	[property: JsonPropertyName("status")] string Status);

/// <summary>
/// A line is addressed by both RoundId and LineId together, not by LineId alone.
/// </summary>
public sealed record RemoveLineRequest(
	[property: JsonPropertyName("roundId")] string RoundId,
	[property: JsonPropertyName("lineId")] string LineId,
	[property: JsonPropertyName("idempotencyKey")] string IdempotencyKey,
	[property: JsonPropertyName("tpvUserId")] string? TpvUserId = null);

public sealed record RemoveLineResponse(
	[property: JsonPropertyName("serverTotal")] string ServerTotal,
	[property: JsonPropertyName("status")] string Status);

public sealed record FireCourseRequest(
	[property: JsonPropertyName("fireCourse")] int FireCourse,
	[property: JsonPropertyName("tpvUserId")] string? TpvUserId = null);

/// <summary>
/// RoundsFired is a count and may be zero. ServerTotal is the string total after firing.
/// </summary>
public sealed record FireCourseResponse(
	[property: JsonPropertyName("roundsFired")] int RoundsFired,
	[property: JsonPropertyName("serverTotal")] string ServerTotal);

/// <summary>
/// Unlike most records here, this one uses init properties instead of a positional constructor.
/// TableId is required, so the compiler rejects an object initializer that omits it, while the
/// other two may stay null.
/// </summary>
public sealed record MoveAccountRequest
{
	[JsonPropertyName("tpvUserId")] public string? TpvUserId { get; init; }
	/// <summary>
	/// ExpectedVersion has the same string type as AccountResponse.Version, PreBillResponse.Version
	/// and AccountConflictDetails.CurrentVersion. Left null, it is written as JSON null unless the
	/// serializer options ignore nulls.
	/// </summary>
	[JsonPropertyName("expectedVersion")] public string? ExpectedVersion { get; init; }
	[JsonPropertyName("tableId")] public required string TableId { get; init; }
}

public sealed record MoveAccountResponse(
	[property: JsonPropertyName("orderId")] string OrderId,
	[property: JsonPropertyName("table")] string? Table);

/// <summary>
/// Carries both an IdempotencyKey and an ExpectedVersion, so one request can be retried by key and
/// also checked against a version.
/// </summary>
public sealed record UpdateAccountRequest(
	[property: JsonPropertyName("idempotencyKey")] string IdempotencyKey,
	[property: JsonPropertyName("customerId")] string? CustomerId,
	[property: JsonPropertyName("customerName")] string? CustomerName,
	[property: JsonPropertyName("notes")] string? Notes,
	[property: JsonPropertyName("expectedVersion")] string? ExpectedVersion,
	[property: JsonPropertyName("tpvUserId")] string? TpvUserId = null);

/// <summary>
/// Version is non-nullable here, unlike the optional customer fields, which default to null.
/// </summary>
public sealed record AccountResponse(
	[property: JsonPropertyName("orderId")] string OrderId,
	[property: JsonPropertyName("kind")] string Kind,
	[property: JsonPropertyName("status")] string Status,
	[property: JsonPropertyName("table")] string? Table,
	[property: JsonPropertyName("version")] string Version,
	[property: JsonPropertyName("customerId")] string? CustomerId = null,
	[property: JsonPropertyName("customerName")] string? CustomerName = null,
	[property: JsonPropertyName("notes")] string? Notes = null);

/// <summary>
/// Pairs the bill with the account's Version at the time it was built.
/// </summary>
public sealed record PreBillResponse(
	[property: JsonPropertyName("orderId")] string OrderId,
	[property: JsonPropertyName("version")] string Version,
	[property: JsonPropertyName("bill")] PreBill Bill);

/// <summary>
/// All six amounts are strings. Already paid lines are kept apart from new ones in LinesPaid and
/// LinesNew, so a reader must combine both arrays to see every line.
/// </summary>
public sealed record PreBill(
	[property: JsonPropertyName("serverTotal")] string ServerTotal,
	[property: JsonPropertyName("grossAmount")] string GrossAmount,
	[property: JsonPropertyName("cashDiscountAmount")] string CashDiscountAmount,
	[property: JsonPropertyName("paidAmount")] string PaidAmount,
	[property: JsonPropertyName("outstandingAmount")] string OutstandingAmount,
	[property: JsonPropertyName("cashClosedAmount")] string CashClosedAmount,
	[property: JsonPropertyName("linesNew")] PreBillLine[] LinesNew,
	[property: JsonPropertyName("linesPaid")] PreBillLine[] LinesPaid);

/// <summary>
/// Quantity is an int, while UnitPrice and LineTotal stay strings like every other amount in these
/// contracts.
/// </summary>
public sealed record PreBillLine(
	[property: JsonPropertyName("name")] string Name,
	[property: JsonPropertyName("quantity")] int Quantity,
	[property: JsonPropertyName("unitPrice")] string UnitPrice,
	[property: JsonPropertyName("lineTotal")] string LineTotal);

/// <summary>
/// Conflict body carrying the server's current version and order state.
/// </summary>
public sealed record AccountConflictDetails(
	[property: JsonPropertyName("currentVersion")] string CurrentVersion,
	[property: JsonPropertyName("status")] string Status,
	[property: JsonPropertyName("table")] string? Table);

#endregion

#region Order status

public sealed record UpdateOrderStatusRequest(
	[property: JsonPropertyName("status")] string Status);

public sealed record UpdateOrderStatusResponse(
	[property: JsonPropertyName("id")] string Id,
	[property: JsonPropertyName("status")] string Status);

/// <summary>
/// Holds the reason code alongside the order's CurrentStatus. A caller can read the actual state
/// without a second request.
/// </summary>
public sealed record OrderStatusRejectionDetails(
	[property: JsonPropertyName("errorCode")] string ErrorCode,
	[property: JsonPropertyName("currentStatus")] string CurrentStatus);

#endregion

#region Order management

/// <summary>
/// Every field is nullable, so an empty DeliveryInput is a valid shape. DeliveryFee is a string
/// amount.
/// </summary>
public sealed record DeliveryInput(
	[property: JsonPropertyName("customerId")] string? CustomerId,
	[property: JsonPropertyName("source")] string? Source,
	[property: JsonPropertyName("channel")] string? Channel,
	[property: JsonPropertyName("displayId")] string? DisplayId,
	[property: JsonPropertyName("address")] string? Address,
	[property: JsonPropertyName("notes")] string? Notes,
	[property: JsonPropertyName("scheduledAt")] DateTimeOffset? ScheduledAt,
	[property: JsonPropertyName("deliveryFee")] string? DeliveryFee);

/// <summary>
/// Reason is required, while Di, a DeliveryInput, may be null.
/// </summary>
public sealed record CancelOrderRequest(
	[property: JsonPropertyName("reason")] string Reason,
	[property: JsonPropertyName("di")] DeliveryInput? Di);

public sealed record CancelOrderResponse(
	[property: JsonPropertyName("orderId")] string OrderId,
	[property: JsonPropertyName("status")] string Status);

public sealed record CancelOrderLineRequest(
	[property: JsonPropertyName("lineId")] string LineId,
	[property: JsonPropertyName("reason")] string Reason);

/// <summary>
/// NewTotal is the string total after the line is cancelled.
/// </summary>
public sealed record CancelOrderLineResponse(
	[property: JsonPropertyName("orderId")] string OrderId,
	[property: JsonPropertyName("newTotal")] string NewTotal);

public sealed record OrderTicketResponse(
	[property: JsonPropertyName("orderId")] string OrderId,
	[property: JsonPropertyName("suggestedFileName")] string SuggestedFileName,
	[property: JsonPropertyName("format")] string Format,
	[property: JsonPropertyName("ticket")] OrderTicket Ticket);

/// <summary>
/// The rendered ticket arrives inline in FileBase64, with ContentType, Width and Height as separate
/// fields. Ticket is a further string beside it.
/// </summary>
public sealed record OrderTicket(
	[property: JsonPropertyName("orderId")] string OrderId,
	[property: JsonPropertyName("ticketFileName")] string TicketFileName,
	[property: JsonPropertyName("format")] string Format,
	[property: JsonPropertyName("contentType")] string ContentType,
	[property: JsonPropertyName("width")] int Width,
	[property: JsonPropertyName("height")] int Height,
	[property: JsonPropertyName("fileBase64")] string FileBase64,
	[property: JsonPropertyName("ticket")] string Ticket);

/// <summary>
/// DiscountAmount is a non-nullable string, so a request always sends some amount value.
/// </summary>
public sealed record InvoiceOrderRequest(
	[property: JsonPropertyName("customerId")] string CustomerId,
	[property: JsonPropertyName("discountAmount")] string DiscountAmount,
	[property: JsonPropertyName("storeId")] string StoreId);

/// <summary>
/// Returns the SaleId created by invoicing, next to the order's OrderId and string Total.
/// </summary>
public sealed record InvoiceOrderResponse(
	[property: JsonPropertyName("orderId")] string OrderId,
	[property: JsonPropertyName("saleId")] string SaleId,
	[property: JsonPropertyName("total")] string Total);

/// <summary>
/// Reuses OpenOrder as its element type, so a change to OpenOrder changes history parsing too.
/// </summary>
public sealed record OrderHistoryResponse(
	[property: JsonPropertyName("orders")] OpenOrder[] Orders);

#endregion

#region Customers

public sealed record CustomerSearchResponse(
	[property: JsonPropertyName("customers")] Customer[] Customers);

/// <summary>
/// Only IdempotencyKey and Name are non-nullable. Every other contact field may be null.
/// </summary>
public sealed record CreateCustomerRequest(
	[property: JsonPropertyName("idempotencyKey")] string IdempotencyKey,
	[property: JsonPropertyName("name")] string Name,
	[property: JsonPropertyName("phone")] string? Phone,
	[property: JsonPropertyName("phone2")] string? Phone2,
	[property: JsonPropertyName("email")] string? Email,
	[property: JsonPropertyName("address")] string? Address,
	[property: JsonPropertyName("nif")] string? Nif,
	[property: JsonPropertyName("notes")] string? Notes);

public sealed record CreateCustomerResponse(
	[property: JsonPropertyName("id")] string Id,
	[property: JsonPropertyName("name")] string Name);

/// <summary>
/// Same field list as CreateCustomerRequest but a separate type, so the two can drift apart
/// independently.
/// </summary>
public sealed record UpdateCustomerRequest(
	[property: JsonPropertyName("idempotencyKey")] string IdempotencyKey,
	[property: JsonPropertyName("name")] string Name,
	[property: JsonPropertyName("phone")] string? Phone,
	[property: JsonPropertyName("phone2")] string? Phone2,
	[property: JsonPropertyName("email")] string? Email,
	[property: JsonPropertyName("address")] string? Address,
	[property: JsonPropertyName("nif")] string? Nif,
	[property: JsonPropertyName("notes")] string? Notes);

public sealed record UpdateCustomerResponse(
	[property: JsonPropertyName("id")] string Id,
	[property: JsonPropertyName("name")] string Name);

#endregion

#region Inventory

/// <summary>
/// Has no JsonPropertyName attributes, so its JSON names follow the serializer options' naming
/// policy rather than fixed camelCase. If ingredients is absent from the JSON, Ingredients keeps
/// its empty-collection default instead of becoming null.
/// </summary>
public sealed record LowStockResponse
{
	public IReadOnlyList<LowStockIngredient> Ingredients { get; init; } = [];
	public DateTimeOffset ServerTime { get; init; }
}

/// <summary>
/// Id and Name are required. Unit defaults to an empty string. StockQuantity and LowStockAlert are
/// doubles, so fractional amounts such as 0.75 are kept.
/// </summary>
public sealed record LowStockIngredient
{
	public required string Id { get; init; }
	public required string Name { get; init; }
	public string Unit { get; init; } = "";
	public double StockQuantity { get; init; }
	public double LowStockAlert { get; init; }
}

/// <summary>
/// StockQuantity here is an int, unlike the double quantities in LowStockIngredient. TrackStock
/// comes as its own flag beside it.
/// </summary>
public sealed record ProductStockResponse(
	[property: JsonPropertyName("productId")] string ProductId,
	[property: JsonPropertyName("trackStock")] bool TrackStock,
	[property: JsonPropertyName("stockQuantity")] int StockQuantity);

#endregion
