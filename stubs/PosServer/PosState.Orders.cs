// Stand-in for the ElbeVio restaurant backend: orders, table accounts, the orders board, paid-order
// actions, tickets and the day history, as the /api/pos/v1 routes drive them. Not the real server.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Numbering;
using ElbeVio.Pos.Core.Permissions;
using ElbeVio.Pos.Core.Verifactu;

namespace ElbeVio.Pos.Stubs;

public sealed partial class PosState
{
    private const string ServerSeries = "FW1";
    private const string ServerRefundSeries = "RW1";

    private readonly Dictionary<string, Order> _orders = new(StringComparer.Ordinal);
    private readonly Dictionary<string, int> _serverInvoiceCounters = new(StringComparer.Ordinal);
    private int _nextOrderNumber = 1;

    private Order NewOrder(string type, string channel, string? tpvUserId)
    {
        var order = new Order
        {
            Id = NewId("ord"), Number = _nextOrderNumber++, Type = type, Channel = channel, CreatedAt = Now,
            TpvUserId = tpvUserId, TpvUserName = tpvUserId is not null && _staff.TryGetValue(tpvUserId, out var u) ? u.Name : null,
        };
        _orders[order.Id] = order;
        return order;
    }

    /// <summary>Every write bumps the order's version and tells the streams.</summary>
    private void Touch(Order order, string? reason = null)
    {
        order.Version++;
        OrdersChanged(order.Id, reason);
    }

    private Order Find(string orderId) => _orders.GetValueOrDefault(orderId) ?? throw NotFound("Pedido desconocido: " + orderId);

    private static ApiError Conflict(string reason, Order order, string message) => new(409, PosErrorCodes.OrderConflict, message,
        new JsonObject { ["reason"] = reason, ["account"] = JsonNode.Parse(PosJson.Serialize(order.ToOpen())) });

    /// <summary>VERSION_MISMATCH: the order has changed since the till read it.</summary>
    private static ApiError Stale(Order order) =>
        Conflict(AccountConflictReasons.VersionMismatch, order, $"El pedido #{order.Number} ha cambiado en otro puesto.");

    /// <summary>An order that can still be written: NOT_OPEN when closed, VERSION_MISMATCH when stale.</summary>
    private Order Writable(string orderId, string? expectedVersion)
    {
        var order = Find(orderId);
        if (!order.IsOpen)
        {
            throw Conflict(AccountConflictReasons.NotOpen, order, $"El pedido #{order.Number} ya está cerrado.");
        }
        if (expectedVersion is not null && expectedVersion != order.VersionText)
        {
            throw Stale(order);
        }
        return order;
    }

    private Order? OpenAccountAt(string tableId, string? except = null) => _orders.Values
        .Where(o => o.IsOpen && o.TableId == tableId && o.Id != except)
        .OrderBy(o => o.CreatedAt)
        .FirstOrDefault();

    // ------------------------------------------------------------------ open orders

    public OpenOrdersResponse OpenOrders() => new()
    {
        Orders = _orders.Values.Where(o => o.IsOpen && o.Channel == OrderChannels.Pos).OrderBy(o => o.CreatedAt).Select(o => o.ToOpen()).ToList(),
        BoardOrders = _orders.Values.Where(o => o.Channel != OrderChannels.Pos && o.BoardStage != BoardStages.Closed)
            .OrderBy(o => o.CreatedAt).Select(o => o.ToOpen()).ToList(),
        ServerTime = Now,
    };

    public AccountResponse GetAccount(string orderId) => new() { Account = Find(orderId).ToOpen(), ServerTime = Now };

    // ------------------------------------------------------------------ table accounts

    public OpenAccountResponse OpenAccount(OpenAccountRequest request) => Idempotent(request.ClientRequestId, PosJson.Serialize(request), () =>
    {
        Staff(request.TpvUserId, TpvAction.CreateOrder);
        var table = request.TableId is { } tableId ? Table(tableId) : null;
        var lines = BuildLines(request.Lines ?? []);
        // A table that already has an account gets the lines as a new round of it.
        if (table is not null && OpenAccountAt(table.Id) is { } current)
        {
            var merged = lines.Count > 0 || request.SendToKitchen ? AddRound(current, lines, request.SendToKitchen) : (int?)null;
            Touch(current);
            return new OpenAccountResponse { Account = current.ToOpen(), Merged = true, Round = merged, ServerTime = Now };
        }
        var type = request.OrderType ?? (table is not null ? SaleOrderType.Table : SaleOrderType.Counter);
        var order = NewOrder(Wire(type), OrderChannels.Pos, request.TpvUserId);
        order.TableId = table?.Id;
        order.TableName = table?.Name;
        order.Guests = request.Guests;
        order.Notes = Clean(request.Notes);
        order.CustomerId = request.Customer?.CustomerId;
        order.CustomerName = Clean(request.Customer?.Name) ?? Clean(request.CustomerName);
        order.CustomerPhone = Clean(request.Customer?.Phone);
        order.CustomerEmail = Clean(request.Customer?.Email);
        if (request.Delivery is { } delivery)
        {
            order.Delivery = new OpenOrderDelivery
            {
                Address = delivery.Address, PostalCode = delivery.PostalCode, City = delivery.City, Province = delivery.Province, Notes = delivery.Notes,
            };
        }
        if (type == SaleOrderType.Delivery)
        {
            RequireDeliveryData(order);
        }
        var round = lines.Count > 0 ? AddRound(order, lines, request.SendToKitchen) : (int?)null;
        OrdersChanged(order.Id);
        return new OpenAccountResponse { Account = order.ToOpen(), Round = round, ServerTime = Now };
    }, r => r with { Account = Find(r.Account.Id).ToOpen(), Duplicate = true, ServerTime = Now });

    public AddRoundResponse AddRound(string orderId, AddRoundRequest request) => Idempotent(request.ClientRequestId, PosJson.Serialize(request), () =>
    {
        Staff(request.TpvUserId, TpvAction.CreateOrder);
        var order = Writable(orderId, request.ExpectedVersion);
        var lines = BuildLines(request.Lines ?? []);
        if (lines.Count == 0 && !request.SendToKitchen)
        {
            throw Validation("La ronda no tiene líneas.");
        }
        var round = AddRound(order, lines, request.SendToKitchen);
        Touch(order);
        return new AddRoundResponse { Account = order.ToOpen(), Round = round, ServerTime = Now };
    }, r => r with { Account = Find(orderId).ToOpen(), Duplicate = true, ServerTime = Now });

    public RemoveLineResponse RemoveLine(string orderId, string itemId, RemoveLineRequest request) => Idempotent(request.ClientRequestId,
        orderId + itemId + PosJson.Serialize(request), () =>
    {
        Staff(request.TpvUserId);
        var order = Writable(orderId, request.ExpectedVersion);
        var index = order.Lines.FindIndex(l => l.Id == itemId);
        if (index < 0)
        {
            throw NotFound("Línea desconocida: " + itemId);
        }
        var line = order.Lines[index];
        var quantity = request.Quantity ?? line.Quantity;
        if (quantity < 1 || quantity > line.Quantity)
        {
            throw Validation($"Solo se pueden quitar entre 1 y {line.Quantity} unidades.");
        }
        var remaining = line.Quantity - quantity;
        if (remaining == 0)
        {
            order.Lines.RemoveAt(index);
        }
        else
        {
            order.Lines[index] = WithQuantity(line, remaining);
        }
        Touch(order);
        return new RemoveLineResponse
        {
            Account = order.ToOpen(), ServerTime = Now,
            Removed = new RemovedLine { ItemId = itemId, Quantity = quantity, RemainingQuantity = remaining, WasSentToKitchen = line.SentToKitchen },
        };
    }, r => r with { Account = Find(orderId).ToOpen(), Duplicate = true, ServerTime = Now });

    public FireCourseResponse FireCourse(string orderId, FireCourseRequest request)
    {
        Staff(request.TpvUserId);
        var order = Writable(orderId, request.ExpectedVersion);
        var now = Now;
        var fired = 0;
        for (var i = 0; i < order.Lines.Count; i++)
        {
            var line = order.Lines[i];
            if (line.Course == request.Course && !line.SentToKitchen && order.SentRounds.Contains(line.Round))
            {
                order.Lines[i] = Fired(line, now);
                fired++;
            }
        }
        if (fired > 0)
        {
            Touch(order);
        }
        return new FireCourseResponse { Account = order.ToOpen(), Course = request.Course, FiredLines = fired, ServerTime = Now };
    }

    public MoveAccountResponse MoveAccount(string orderId, MoveAccountRequest request)
    {
        Staff(request.TpvUserId);
        var order = Writable(orderId, request.ExpectedVersion);
        var table = Table(request.TableId);
        if (order.TableId == table.Id)
        {
            throw Validation($"La cuenta ya está en la mesa {table.Name}.");
        }
        if (OpenAccountAt(table.Id, except: order.Id) is not { } target)
        {
            order.TableId = table.Id;
            order.TableName = table.Name;
            order.Type = Wire(SaleOrderType.Table);
            Touch(order);
            return new MoveAccountResponse { Account = order.ToOpen(), FromOrderId = order.Id, ServerTime = Now };
        }
        // An occupied table: the two accounts are joined there and the moved one is gone.
        var offset = target.Lines.Concat(order.Lines).Select(l => l.Round).DefaultIfEmpty(0).Max();
        foreach (var line in order.Lines)
        {
            target.Lines.Add(line with { Round = line.Round + offset });
        }
        foreach (var (round, at) in order.RoundsAt)
        {
            target.RoundsAt[round + offset] = at;
        }
        target.SentRounds.UnionWith(order.SentRounds.Select(r => r + offset));
        target.Guests = target.Guests + order.Guests ?? target.Guests ?? order.Guests;
        target.Notes = string.Join(" · ", new[] { target.Notes, order.Notes }.Where(n => !string.IsNullOrWhiteSpace(n))) is { Length: > 0 } notes ? notes : null;
        target.KitchenAt ??= order.KitchenAt;
        _orders.Remove(order.Id);
        OrdersChanged(order.Id);
        Touch(target);
        return new MoveAccountResponse { Account = target.ToOpen(), Merged = true, FromOrderId = order.Id, ServerTime = Now };
    }

    public PreBillResponse PreBill(string orderId, PreBillRequest request)
    {
        var userName = Staff(request.TpvUserId);
        var order = Writable(orderId, request.ExpectedVersion);
        order.RequestedBillAt = Now;
        Touch(order);
        var bill = new PreBill
        {
            OrderId = order.Id, OrderNumber = order.Number, TableName = order.TableName, Guests = order.Guests, CustomerName = order.CustomerName,
            Restaurant = new PreBillRestaurant { Name = _restaurant.Name, LegalName = _restaurant.LegalName, Cif = _restaurant.Cif, Address = _restaurant.Address },
            TpvUserName = userName, PrintedAt = Now,
            Lines = order.Lines.Select(l => new PreBillLine
            {
                Name = l.Name, Quantity = l.Quantity, UnitPriceCents = l.UnitPriceCents, TotalCents = l.TotalCents, TaxRate = l.TaxRate,
                Modifiers = l.Modifiers.Select(m => new PreBillLineModifier { Name = m.Name, PriceCents = m.PriceCents }).ToList(),
            }).ToList(),
            SubtotalCents = order.Subtotal, DiscountCents = -order.Discount, DeliveryFeeCents = order.DeliveryFeeCents, TipCents = order.TipCents,
            TotalCents = order.Total, PaidCents = order.PaidCents, TaxBreakdown = Taxes(order),
            PerGuestCents = order.Guests is > 1 and var guests ? (order.Total + guests - 1) / guests : null,
            Legend = "CUENTA — NO ES FACTURA",
        };
        return new PreBillResponse { Account = order.ToOpen(), Bill = bill, ServerTime = Now };
    }

    /// <summary>PATCH accounts/{id}: only the keys present change; a null clears a text or the guests.</summary>
    public AccountResponse UpdateAccount(string orderId, JsonElement body)
    {
        string? Text(JsonElement e, string name) => e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
        bool Has(JsonElement e, string name) => e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out _);
        var tpvUserId = Text(body, "tpvUserId") ?? throw Validation("Falta tpvUserId.");
        var expectedVersion = Text(body, "expectedVersion") ?? throw Validation("Falta expectedVersion.");
        Staff(tpvUserId, Has(body, "discountPercent") ? TpvAction.ApplyDiscount : null);
        var order = Writable(orderId, expectedVersion);
        if (Has(body, "guests"))
        {
            order.Guests = body.GetProperty("guests").ValueKind == JsonValueKind.Number ? body.GetProperty("guests").GetInt32() : null;
        }
        if (Has(body, "notes")) order.Notes = Clean(Text(body, "notes"));
        if (Has(body, "customerId")) order.CustomerId = Clean(Text(body, "customerId"));
        if (Has(body, "customerName")) order.CustomerName = Clean(Text(body, "customerName"));
        if (body.TryGetProperty("billRequested", out var bill) && bill.ValueKind is JsonValueKind.True or JsonValueKind.False)
        {
            order.RequestedBillAt = bill.GetBoolean() ? order.RequestedBillAt ?? Now : null;
        }
        if (body.TryGetProperty("discountPercent", out var percent) && percent.ValueKind == JsonValueKind.Number)
        {
            var value = percent.GetDouble();
            order.DiscountPercent = value is < 0 or > 100 ? throw Validation("El descuento va de 0 a 100 %.") : value == 0 ? null : value;
        }
        if (body.TryGetProperty("customer", out var customer) && customer.ValueKind == JsonValueKind.Object)
        {
            if (Has(customer, "customerId")) order.CustomerId = Clean(Text(customer, "customerId"));
            if (Has(customer, "name")) order.CustomerName = Clean(Text(customer, "name"));
            if (Has(customer, "phone")) order.CustomerPhone = Clean(Text(customer, "phone"));
            if (Has(customer, "email")) order.CustomerEmail = Clean(Text(customer, "email"));
        }
        if (body.TryGetProperty("delivery", out var delivery) && delivery.ValueKind == JsonValueKind.Object)
        {
            if (order.Type != Wire(SaleOrderType.Delivery))
            {
                throw Unprocessable(OrderActionRejectionReasons.NotDelivery, "Los datos de envío solo se guardan en pedidos a domicilio.");
            }
            order.Delivery = new OpenOrderDelivery
            {
                Address = Text(delivery, "address") ?? "", PostalCode = Text(delivery, "postalCode"), City = Text(delivery, "city"),
                Province = Text(delivery, "province"), Notes = Text(delivery, "notes"),
            };
        }
        if (order.Type == Wire(SaleOrderType.Delivery))
        {
            RequireDeliveryData(order);
        }
        Touch(order);
        return new AccountResponse { Account = order.ToOpen(), ServerTime = Now };
    }

    private static void RequireDeliveryData(Order order)
    {
        if (string.IsNullOrWhiteSpace(order.CustomerName) || string.IsNullOrWhiteSpace(order.CustomerPhone) || string.IsNullOrWhiteSpace(order.Delivery?.Address))
        {
            throw Unprocessable(OrderActionRejectionReasons.DeliveryDataRequired, "Un pedido a domicilio necesita nombre, teléfono y dirección.");
        }
    }

    /// <summary>Priced lines from the catalog; unknown products or modifiers are refused.</summary>
    private List<OpenOrderLine> BuildLines(IEnumerable<AccountLineInput> inputs) => inputs.Select(input =>
    {
        var product = Product(input.ProductId);
        if (product.IsSoldOut || !product.IsAvailable)
        {
            throw new ApiError(422, PosErrorCodes.Unprocessable, $"{product.Name} no está disponible.", new JsonObject { ["reason"] = "SOLD_OUT" });
        }
        if (input.Quantity is < 1 or > ContractLimits.MaxLineQuantity)
        {
            throw Validation($"Cantidad no válida para {product.Name}.");
        }
        // Lists left out of a request read as null (the generator sets every init member).
        var modifiers = (input.Modifiers ?? []).Select(m => _modifiers.TryGetValue(m.ModifierId, out var mod) && mod.ProductId == product.Id && mod.Modifier.IsAvailable
            ? new OpenOrderLineModifier { ModifierId = m.ModifierId, Name = mod.Modifier.Name, PriceCents = mod.Modifier.PriceCents }
            : throw Validation($"Modificador no válido para {product.Name}: {m.ModifierId}")).ToList();
        return WithQuantity(new OpenOrderLine
        {
            Id = NewId("itm"), ProductId = product.Id, Name = product.Name, Quantity = input.Quantity, UnitPriceCents = UnitPrice(product),
            TaxRate = product.TaxRate, Modifiers = modifiers, Notes = Clean(input.Notes), Course = input.Course, TotalCents = 0, CreatedAt = Now,
        }, input.Quantity);
    }).ToList();

    private static OpenOrderLine WithQuantity(OpenOrderLine line, int quantity) =>
        line with { Quantity = quantity, TotalCents = (line.UnitPriceCents + line.Modifiers.Sum(m => m.PriceCents)) * quantity };

    private static OpenOrderLine Fired(OpenOrderLine line, DateTimeOffset at) => line with { SentToKitchen = true, SentToKitchenAt = at, FiredAt = at };

    /// <summary>
    /// Adds a round. Sending to the kitchen sends everything not yet sent: lines with no course or
    /// the first course go now, later courses wait until their course is fired.
    /// </summary>
    private int AddRound(Order order, List<OpenOrderLine> lines, bool sendToKitchen)
    {
        var round = order.RoundsAt.Keys.DefaultIfEmpty(0).Max() + 1;
        if (lines.Count > 0)
        {
            order.RoundsAt[round] = Now;
            order.Lines.AddRange(lines.Select(l => l with { Round = round }));
        }
        else
        {
            round--;
        }
        if (sendToKitchen)
        {
            var now = Now;
            order.SentRounds.UnionWith(order.RoundsAt.Keys);
            order.KitchenAt ??= now;
            for (var i = 0; i < order.Lines.Count; i++)
            {
                if (order.Lines[i] is { SentToKitchen: false, Course: null or <= Courses.First } line)
                {
                    order.Lines[i] = Fired(line, now);
                }
            }
        }
        return round;
    }

    // ------------------------------------------------------------------ board status

    public UpdateOrderStatusResponse UpdateStatus(string orderId, UpdateOrderStatusRequest request) =>
        Idempotent(request.ClientRequestId, orderId + PosJson.Serialize(request), () =>
    {
        Staff(request.TpvUserId, request.Action == OrderStatusActions.Reject ? TpvAction.CancelOrder : TpvAction.AdvanceOrder);
        var order = Find(orderId);
        if (request.ExpectedVersion != order.VersionText)
        {
            throw Stale(order);
        }
        ApiError Refuse(string reason, string message) => new(422, PosErrorCodes.Unprocessable, message,
            new JsonObject { ["reason"] = reason, ["boardStage"] = order.BoardStage });
        if (!order.StatusActions().Contains(request.Action))
        {
            throw Refuse(OrderStatusRejectionReasons.InvalidTransition, $"«{request.Action}» no se puede hacer con el pedido en {order.BoardStage}.");
        }
        var now = Now;
        switch (request.Action)
        {
            case OrderStatusActions.Accept:
                order.BoardStage = BoardStages.Preparing;
                order.KitchenAt = now;
                for (var i = 0; i < order.Lines.Count; i++)
                {
                    order.Lines[i] = Fired(order.Lines[i], now);
                }
                order.SentRounds.UnionWith(order.RoundsAt.Keys);
                break;
            case OrderStatusActions.Ready:
                order.BoardStage = BoardStages.Ready;
                break;
            case OrderStatusActions.OutForDelivery or OrderStatusActions.Delivered when !order.Paid:
                throw Refuse(OrderStatusRejectionReasons.Unpaid, $"El pedido #{order.Number} no está cobrado.");
            case OrderStatusActions.OutForDelivery:
                order.BoardStage = BoardStages.OutForDelivery;
                break;
            case OrderStatusActions.Delivered:
                order.BoardStage = BoardStages.Closed;
                break;
            case OrderStatusActions.Reject when order.Paid:
                throw Refuse(order.PaidOnline ? OrderStatusRejectionReasons.PaidOnline : OrderStatusRejectionReasons.Paid,
                    $"El pedido #{order.Number} ya está cobrado.");
            case OrderStatusActions.Reject:
                order.BoardStage = BoardStages.Closed;
                order.Status = "CANCELLED";
                order.IsOpen = false;
                order.Notes = string.IsNullOrWhiteSpace(request.Reason) ? order.Notes : "Rechazado: " + request.Reason;
                break;
        }
        order.SyncStatus();
        Touch(order);
        return new UpdateOrderStatusResponse { Order = order.ToOpen(), Version = order.VersionText, ServerTime = Now };
    }, r => r with { Duplicate = true, ServerTime = Now });

    // ------------------------------------------------------------------ paid-order actions

    public CancelOrderResponse CancelOrder(string orderId, CancelOrderRequest request) => Idempotent(request.ClientRequestId,
        orderId + PosJson.Serialize(request), () =>
    {
        var order = Find(orderId);
        Staff(request.TpvUserId, order.Paid ? TpvAction.RefundOrder : TpvAction.CancelOrder);
        NotFinal(order, request.ExpectedVersion);
        if (order.Sale is not null)
        {
            throw Unprocessable(OrderActionRejectionReasons.TerminalSale, "Este pedido se cobró en un TPV: se abona desde ese terminal.");
        }
        RefundSummary? refund = null;
        if (order.Paid)
        {
            refund = Refund(order, order.Lines.Select(l => (l, l.Quantity - order.RefundedQuantity(l.Id))).ToList(), request.Reason, withDeliveryFee: true);
            order.Status = "REFUNDED";
        }
        else
        {
            order.Status = "CANCELLED";
            order.Notes = "Anulado: " + request.Reason;
        }
        order.IsOpen = false;
        order.BoardStage = BoardStages.Closed;
        Touch(order);
        return new CancelOrderResponse
        {
            Order = order.ToOpen(), Result = refund is null ? CancelOrderResults.Cancelled : CancelOrderResults.Refunded, Refund = refund,
            OnlinePaymentToRefund = refund is not null && order.PaidOnline, ServerTime = Now,
        };
    }, r => r with { Order = Find(orderId).ToOpen(), Duplicate = true, ServerTime = Now });

    public CancelOrderLineResponse CancelOrderLine(string orderId, string itemId, CancelOrderLineRequest request) => Idempotent(request.ClientRequestId,
        orderId + itemId + PosJson.Serialize(request), () =>
    {
        var order = Find(orderId);
        Staff(request.TpvUserId, TpvAction.RefundOrder);
        NotFinal(order, request.ExpectedVersion);
        if (!order.Paid)
        {
            throw Unprocessable(OrderActionRejectionReasons.NotPaid, "El pedido no está cobrado: las líneas se quitan de la cuenta.");
        }
        if (order.Sale is not null)
        {
            throw Unprocessable(OrderActionRejectionReasons.TerminalSale, "Este pedido se cobró en un TPV: se abona desde ese terminal.");
        }
        var line = order.Lines.FirstOrDefault(l => l.Id == itemId) ?? throw NotFound("Línea desconocida: " + itemId);
        var left = line.Quantity - order.RefundedQuantity(line.Id);
        var quantity = request.Quantity ?? left;
        if (quantity < 1 || quantity > left)
        {
            throw Unprocessable(OrderActionRejectionReasons.PartialQuantity, $"Solo quedan {left} unidades por abonar.");
        }
        var refund = Refund(order, [(line, quantity)], request.Reason, withDeliveryFee: false);
        if (order.Lines.All(l => order.RefundedQuantity(l.Id) >= l.Quantity))
        {
            order.Status = "REFUNDED";
            order.IsOpen = false;
            order.BoardStage = BoardStages.Closed;
        }
        Touch(order);
        return new CancelOrderLineResponse
        {
            Order = order.ToOpen(), ItemId = itemId, Refund = refund, OnlinePaymentToRefund = order.PaidOnline, ServerTime = Now,
            LineQuantity = line.Quantity, RefundedQuantity = order.RefundedQuantity(line.Id),
        };
    }, r => r with { Order = Find(orderId).ToOpen(), Duplicate = true, ServerTime = Now });

    /// <summary>A paid-order action's order: NOT_OPEN when already cancelled or refunded, VERSION_MISMATCH when stale.</summary>
    private static void NotFinal(Order order, string? expectedVersion)
    {
        if (order.Status is "CANCELLED" or "REFUNDED")
        {
            throw Conflict(AccountConflictReasons.NotOpen, order, $"El pedido #{order.Number} ya está anulado o devuelto.");
        }
        if (expectedVersion is not null && expectedVersion != order.VersionText)
        {
            throw Stale(order);
        }
    }

    /// <summary>A server credit note, paid back the way the order was paid: online in the panel, cash from the till.</summary>
    private RefundSummary Refund(Order order, List<(OpenOrderLine Line, int Quantity)> lines, string reason, bool withDeliveryFee)
    {
        var credit = NewOrder(order.Type, order.Channel, order.TpvUserId);
        credit.Notes = "Abono del pedido #" + order.Number.ToString(CultureInfo.InvariantCulture) + ": " + reason;
        credit.TableName = order.TableName;
        credit.CustomerName = order.CustomerName;
        foreach (var (line, quantity) in lines.Where(x => x.Quantity > 0))
        {
            var part = WithQuantity(line with { Id = NewId("itm") }, quantity);
            credit.Lines.Add(part with { TotalCents = -part.TotalCents });
            order.Refunded[line.Id] = order.RefundedQuantity(line.Id) + quantity;
        }
        if (withDeliveryFee && order.DeliveryFeeCents > 0)
        {
            credit.Lines.Add(new OpenOrderLine
            {
                Id = NewId("itm"), Name = "Gastos de envío", Quantity = 1, UnitPriceCents = order.DeliveryFeeCents, TotalCents = -order.DeliveryFeeCents,
                TaxRate = DeliveryFeeRate(order),
            });
        }
        var total = credit.Lines.Sum(l => l.TotalCents);
        var method = order.Payments.Select(p => p.Method).FirstOrDefault() ?? "ONLINE";
        credit.Paid = true;
        credit.PaidOnline = order.PaidOnline;
        credit.IsOpen = false;
        credit.BoardStage = BoardStages.Closed;
        credit.Status = "REFUNDED";
        credit.PaidCents = total;
        credit.Payments.Add(new OrderTicketPayment { Method = method, AmountCents = total });
        credit.Invoice = IssueServerInvoice(ServerRefundSeries, "R5", credit, null, null);
        order.RefundedCents += -total;
        OrdersChanged(credit.Id);
        return new RefundSummary
        {
            OrderId = credit.Id, OrderNumber = credit.Number, TotalCents = -total, CashCents = method == "CASH" ? -total : 0,
            CardCents = method == "CARD" ? -total : 0, OnlineCents = method == "ONLINE" ? -total : 0, OtherCents = method == "OTHER" ? -total : 0,
        };
    }

    /// <summary>The delivery fee is taxed at the lines' highest rate.</summary>
    private static double DeliveryFeeRate(Order order) => order.Lines.Select(l => l.TaxRate).DefaultIfEmpty(21).Max();

    private OrderTicketInvoice IssueServerInvoice(string series, string aeatType, Order order, OrderTicketRecipient? recipient, string? substitutes)
    {
        var now = Now;
        var key = series + "/" + now.Year.ToString(CultureInfo.InvariantCulture);
        var sequence = _serverInvoiceCounters[key] = _serverInvoiceCounters.GetValueOrDefault(key) + 1;
        var number = InvoiceNumbering.Format(series, now.Year, sequence);
        var cif = _restaurant.Cif ?? "";
        var qr = "https://prewww2.aeat.es/wlpl/TIKE-CONT/ValidarQR?nif=" + Uri.EscapeDataString(cif) + "&numserie=" + Uri.EscapeDataString(number)
            + "&fecha=" + VerifactuFormat.FormatFechaAeat(now) + "&importe=" + VerifactuFormat.FormatAmount(order.Total);
        return new OrderTicketInvoice
        {
            Number = number, AeatType = aeatType, IssueDate = now, QrUrl = qr, ShowVerifactuLegend = _restaurant.Verifactu.SubmissionEnabled,
            Recipient = recipient, Substitutes = substitutes is null ? [] : [substitutes],
        };
    }

    public InvoiceOrderResponse InvoiceOrder(string orderId, InvoiceOrderRequest request) => Idempotent(request.ClientRequestId,
        orderId + PosJson.Serialize(request), () =>
    {
        Staff(request.TpvUserId);
        var order = Find(orderId);
        if (!order.Paid || order.Status is "CANCELLED")
        {
            throw Unprocessable(OrderActionRejectionReasons.NotPaid, "El pedido no está cobrado: no se puede facturar.");
        }
        if (order.Sale is not null)
        {
            throw Unprocessable(OrderActionRejectionReasons.TerminalSale, "Este pedido se cobró en un TPV: se factura desde ese terminal.");
        }
        if (order.Invoice is { AeatType: "F1" } || order.Status == "REFUNDED" || order.Total <= 0)
        {
            throw Unprocessable(OrderActionRejectionReasons.InvoiceInvalid, "el pedido ya tiene factura completa o está devuelto.");
        }
        string nif;
        try { nif = CleanNif(request.Recipient.Nif)!; }
        catch (ApiError) { throw Unprocessable(OrderActionRejectionReasons.InvoiceInvalid, "el NIF del destinatario no es válido."); }
        if (string.IsNullOrWhiteSpace(request.Recipient.Name) || string.IsNullOrWhiteSpace(request.Recipient.Address) || nif is null)
        {
            throw Unprocessable(OrderActionRejectionReasons.InvoiceInvalid, "faltan el nombre, el NIF o la dirección del destinatario.");
        }
        var address = string.Join(", ", new[] { request.Recipient.Address, request.Recipient.PostalCode, request.Recipient.City, request.Recipient.Country }
            .Where(v => !string.IsNullOrWhiteSpace(v)));
        var customerId = request.CustomerId ?? _customers.Values.FirstOrDefault(c => c.FiscalNif == nif)?.Id;
        if (customerId is null)
        {
            var customer = new Customer { Id = NewId("cus"), Name = request.Recipient.Name, FiscalName = request.Recipient.Name, FiscalNif = nif, FiscalAddress = address };
            _customers[customer.Id] = customer;
            customerId = customer.Id;
        }
        order.CustomerId ??= customerId;
        order.Invoice = IssueServerInvoice(ServerSeries, "F1", order,
            new OrderTicketRecipient { Name = request.Recipient.Name, Nif = nif, Address = address }, order.Invoice?.Number);
        Touch(order);
        var invoice = order.Invoice;
        var taxes = Taxes(order);
        return new InvoiceOrderResponse
        {
            Invoice = new IssuedInvoice
            {
                Id = invoice.Number, Number = invoice.Number, AeatType = invoice.AeatType, IssuedAt = invoice.IssueDate,
                Recipient = new IssuedInvoiceRecipient { Name = request.Recipient.Name, Nif = nif, Address = address },
                TotalCents = order.Total, TaxBreakdown = taxes, Substitutes = invoice.Substitutes,
                BaseCents = taxes.Sum(t => t.BaseCents), TaxCents = taxes.Sum(t => t.TaxCents),
            },
            Ticket = Ticket(order, taxes), ServerTime = Now, CustomerId = customerId,
        };
    }, r => r with { Duplicate = true, ServerTime = Now });

    public OrderTicketResponse GetTicket(string orderId)
    {
        var order = Find(orderId);
        if (!order.Paid)
        {
            throw new ApiError(409, "NOT_CHARGED", $"El pedido #{order.Number} no está cobrado: no tiene ticket.");
        }
        return new OrderTicketResponse { Ticket = Ticket(order), IsTerminalSale = order.Sale is not null, ServerTime = Now };
    }

    /// <summary>The order's ticket; <paramref name="taxes"/> is its tax breakdown when the caller already has it.</summary>
    private OrderTicket Ticket(Order order, IReadOnlyList<SaleTaxBreakdownEntry>? taxes = null)
    {
        var sale = order.Sale;
        return new OrderTicket
        {
            Restaurant = new OrderTicketRestaurant { Name = _restaurant.Name, LegalName = _restaurant.LegalName, Cif = _restaurant.Cif, Address = _restaurant.Address },
            Order = new OrderTicketOrder
            {
                Id = order.Id, OrderNumber = order.Number, CreatedAt = order.CreatedAt, Type = order.Type, TableName = order.TableName, TpvUserName = order.TpvUserName,
            },
            Lines = order.Lines.Select(l => new OrderTicketLine
            {
                Name = l.Name, Quantity = l.Quantity, UnitPriceCents = l.UnitPriceCents, TotalCents = l.TotalCents, TaxRate = l.TaxRate,
                Modifiers = l.Modifiers.Select(m => new OrderTicketModifier { Name = m.Name, PriceCents = m.PriceCents }).ToList(),
            }).ToList(),
            DiscountCents = order.Discount,
            TotalCents = order.Total,
            TaxBreakdown = sale?.TaxBreakdown ?? taxes ?? Taxes(order),
            Payments = order.Payments.ToList(),
            Invoice = order.Invoice ?? (sale is null ? null : new OrderTicketInvoice
            {
                Number = sale.Invoice.Number, AeatType = Wire(sale.Invoice.Type), IssueDate = sale.Invoice.IssuedAt,
                ShowVerifactuLegend = _restaurant.Verifactu.SubmissionEnabled,
                Recipient = sale.Invoice.Recipient is { } r ? new OrderTicketRecipient { Name = r.Name, Nif = r.Nif, Address = r.Address } : null,
            }),
        };
    }

    // ------------------------------------------------------------------ history

    public OrderHistoryResponse History(string? date)
    {
        var today = Day(Now);
        DateOnly day = today;
        if (date is not null && !DateOnly.TryParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out day))
        {
            throw Validation("Fecha no válida: " + date);
        }
        if (day < today.AddDays(-30))
        {
            throw Validation("El historial llega a 30 días atrás.");
        }
        var orders = _orders.Values.Where(o => Day(o.CreatedAt) == day).OrderByDescending(o => o.CreatedAt).Select(o => new HistoryOrder
        {
            Id = o.Id, OrderNumber = o.Number, CreatedAt = o.CreatedAt, Status = o.Status, Type = o.Type, Source = o.Channel, Channel = o.Channel,
            TableName = o.TableName, CustomerName = o.CustomerName, CustomerPhone = o.CustomerPhone, CustomerId = o.CustomerId, Notes = o.Notes,
            TpvUserId = o.TpvUserId, TpvUserName = o.TpvUserName, TerminalId = o.TerminalId,
            TerminalName = o.TerminalId == _terminal.Id ? _terminal.Name : null, IsThisTerminal = o.TerminalId == _terminal.Id,
            IsTerminalSale = o.Sale is not null, IsPaid = o.Paid, PaymentMethods = o.Payments.Select(p => p.Method).Distinct().ToList(),
            TotalCents = o.Total, DiscountCents = o.Discount, TipCents = o.TipCents, RefundedCents = o.RefundedCents,
            Invoice = o.Invoice is { } i ? new HistoryOrderInvoice { Number = i.Number, AeatType = i.AeatType, IssuedAt = i.IssueDate }
                : o.Sale is { } s ? new HistoryOrderInvoice { Number = s.Invoice.Number, AeatType = Wire(s.Invoice.Type), IssuedAt = s.Invoice.IssuedAt, TerminalId = o.TerminalId }
                : null,
            Lines = o.Lines.Select(l => new HistoryOrderLine
            {
                Id = l.Id, ProductId = l.ProductId, Name = l.Name, Quantity = l.Quantity, UnitPriceCents = l.UnitPriceCents, TotalCents = l.TotalCents,
                Notes = l.Notes, RefundedQuantity = o.RefundedQuantity(l.Id),
                Modifiers = l.Modifiers.Select(m => new HistoryOrderModifier { Name = m.Name, PriceCents = m.PriceCents }).ToList(),
            }).ToList(),
        }).ToList();
        return new OrderHistoryResponse
        {
            Date = day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), Timezone = _restaurant.Timezone, Orders = orders, ServerTime = Now,
        };
    }

    // ------------------------------------------------------------------ other channels (stand-in)

    /// <summary>
    /// Stand-in for an order placed through the venue's web shop ("online", paid online) or handed
    /// off from WhatsApp ("whatsapp", to be charged at the till). It lands on the orders board.
    /// </summary>
    public OpenOrder PlaceOnlineOrder(StubOrderRequest request)
    {
        var whatsapp = string.Equals(request.Channel, "whatsapp", StringComparison.OrdinalIgnoreCase);
        var type = (request.Type ?? "TAKEAWAY").ToUpperInvariant();
        if (type is not ("TAKEAWAY" or "DELIVERY"))
        {
            throw Validation("El tipo de un pedido online es TAKEAWAY o DELIVERY.");
        }
        var lines = BuildLines(request.Lines ?? []);
        if (lines.Count == 0)
        {
            throw Validation("El pedido no tiene líneas.");
        }
        var order = NewOrder(type, whatsapp ? OrderChannels.WhatsApp : OrderChannels.Online, null);
        order.BoardStage = BoardStages.New;
        order.CustomerName = Clean(request.CustomerName);
        order.CustomerPhone = Clean(request.CustomerPhone);
        order.CustomerEmail = Clean(request.CustomerEmail);
        order.Notes = Clean(request.Notes);
        order.DeliveryFeeCents = type == "DELIVERY" ? request.DeliveryFeeCents ?? 250 : 0;
        if (Clean(request.Address) is { } address)
        {
            order.Delivery = new OpenOrderDelivery { Address = address, PostalCode = request.PostalCode, City = request.City };
        }
        if (type == "DELIVERY")
        {
            RequireDeliveryData(order);
        }
        order.RoundsAt[1] = order.CreatedAt;
        order.Lines.AddRange(lines.Select(l => l with { Round = 1 }));
        if (request.Paid ?? !whatsapp)
        {
            // Paid on the web (or in cash to the rider or at the counter of another channel): it is sold, so stock goes down now.
            var method = (request.PaymentMethod ?? "ONLINE").ToUpperInvariant();
            order.Paid = true;
            order.PaidOnline = method == "ONLINE";
            order.PaidCents = order.Total;
            order.IsOpen = false;
            order.Payments.Add(new OrderTicketPayment { Method = method, AmountCents = order.Total });
            foreach (var line in order.Lines)
            {
                MoveStock(line.ProductId!, -line.Quantity);
            }
        }
        order.SyncStatus();
        OrdersChanged(order.Id, whatsapp ? PosStreamReasons.WhatsappHandoff : null);
        return order.ToOpen();
    }

    public sealed record StubOrderRequest(
        string? Channel, string? Type, string? CustomerName, string? CustomerPhone, string? CustomerEmail, string? Address,
        string? PostalCode, string? City, string? Notes, bool? Paid, long? DeliveryFeeCents, List<AccountLineInput>? Lines,
        string? PaymentMethod = null);

    // ------------------------------------------------------------------ the order record

    private sealed class Order
    {
        public required string Id { get; init; }
        public required int Number { get; init; }
        public required string Type { get; set; }
        public required string Channel { get; init; }
        public required DateTimeOffset CreatedAt { get; set; }
        public int Version { get; set; } = 1;
        public string VersionText => Version.ToString(CultureInfo.InvariantCulture);
        public string Status { get; set; } = "PENDING";
        public string BoardStage { get; set; } = BoardStages.Account;
        public bool IsOpen { get; set; } = true;
        public bool Paid { get; set; }
        public bool PaidOnline { get; set; }
        public string? TableId { get; set; }
        public string? TableName { get; set; }
        public string? CustomerId { get; set; }
        public string? CustomerName { get; set; }
        public string? CustomerPhone { get; set; }
        public string? CustomerEmail { get; set; }
        public string? Notes { get; set; }
        public string? TpvUserId { get; init; }
        public string? TpvUserName { get; init; }
        public string? TerminalId { get; set; }
        public OpenOrderDelivery? Delivery { get; set; }
        public int? Guests { get; set; }
        public double? DiscountPercent { get; set; }
        public long? FixedDiscountCents { get; set; }
        public long DeliveryFeeCents { get; set; }
        public long TipCents { get; set; }
        public long PaidCents { get; set; }
        public long RefundedCents { get; set; }
        public DateTimeOffset? RequestedBillAt { get; set; }
        public DateTimeOffset? KitchenAt { get; set; }
        public Sale? Sale { get; set; }
        public OrderTicketInvoice? Invoice { get; set; }
        public List<OrderTicketPayment> Payments { get; } = [];
        public List<OpenOrderLine> Lines { get; } = [];
        public Dictionary<string, int> Refunded { get; } = new(StringComparer.Ordinal);
        public SortedDictionary<int, DateTimeOffset> RoundsAt { get; } = [];
        public HashSet<int> SentRounds { get; } = [];

        public int RefundedQuantity(string lineId) => Refunded.GetValueOrDefault(lineId);
        public long Subtotal => Lines.Sum(l => l.TotalCents);
        public long Discount => FixedDiscountCents
            ?? (DiscountPercent is { } p ? Math.Clamp((long)Math.Round(Subtotal * p / 100.0, MidpointRounding.AwayFromZero), 0, Math.Max(0, Subtotal)) : 0);
        public long Total => Subtotal - Discount + DeliveryFeeCents + TipCents;

        /// <summary>Paid by a sale issued on the till (its own invoice, payments and tip).</summary>
        public void PayWith(Sale sale, string terminalId)
        {
            Sale = sale;
            TerminalId = terminalId;
            TipCents = sale.TipCents;
            PaidCents = sale.TotalCents;
            Paid = true;
            IsOpen = false;
            Payments.AddRange(sale.Payments.Select(p => new OrderTicketPayment { Method = Wire(p.Method), AmountCents = p.AmountCents }));
            if (BoardStage == BoardStages.Account)
            {
                BoardStage = BoardStages.Closed;
            }
            SyncStatus();
        }

        /// <summary>The business status follows the board and the payment unless it is final.</summary>
        public void SyncStatus()
        {
            if (Status is "CANCELLED" or "REFUNDED")
            {
                return;
            }
            Status = BoardStage switch
            {
                BoardStages.Preparing => "PREPARING",
                BoardStages.Ready => "READY",
                BoardStages.OutForDelivery => "DELIVERING",
                BoardStages.Closed when Channel != OrderChannels.Pos => "DELIVERED",
                _ => Paid ? "PAID" : "PENDING",
            };
        }

        public IReadOnlyList<string> StatusActions() => Channel == OrderChannels.Pos || Status is "CANCELLED" or "REFUNDED" ? [] : BoardStage switch
        {
            BoardStages.New => [OrderStatusActions.Accept, OrderStatusActions.Reject],
            BoardStages.Preparing => [OrderStatusActions.Ready],
            BoardStages.Ready => Type == "DELIVERY" ? [OrderStatusActions.OutForDelivery] : [OrderStatusActions.Delivered],
            BoardStages.OutForDelivery => [OrderStatusActions.Delivered],
            _ => [],
        };

        /// <summary>Courses sent with their round but not yet fired.</summary>
        private IEnumerable<OpenOrderLine> Held => Lines.Where(l => !l.SentToKitchen && l.Course > Courses.First && SentRounds.Contains(l.Round));

        public OpenOrder ToOpen() => new()
        {
            Id = Id, OrderNumber = Number, Version = VersionText, Type = Type, Source = Channel, Status = Status, TableId = TableId, TableName = TableName,
            CustomerName = CustomerName, Notes = Notes, CreatedAt = CreatedAt, Lines = Lines.ToList(), SubtotalCents = Subtotal, DiscountCents = Discount,
            DeliveryFeeCents = DeliveryFeeCents, TipCents = TipCents, TotalCents = Total, PaidCents = PaidCents, IsOpen = IsOpen, Guests = Guests,
            RequestedBillAt = RequestedBillAt, KitchenAt = KitchenAt, CustomerId = CustomerId, TpvUserId = TpvUserId, TpvUserName = TpvUserName,
            Rounds = RoundsAt.Select(r =>
            {
                var lines = Lines.Where(l => l.Round == r.Key).ToList();
                return new OpenOrderRound
                {
                    Round = r.Key, CreatedAt = r.Value, LineCount = lines.Count,
                    KitchenStatus = lines.Count == 0 ? KitchenStatuses.None : !SentRounds.Contains(r.Key) ? KitchenStatuses.NotSent
                        : lines.All(l => l.SentToKitchen) ? KitchenStatuses.Sent : KitchenStatuses.Partial,
                    PendingCourses = Held.Where(l => l.Round == r.Key).Select(l => l.Course!.Value).Distinct().Order().ToList(),
                };
            }).ToList(),
            PendingCourses = Held.Select(l => l.Course!.Value).Distinct().Order().ToList(),
            BoardStage = BoardStage, StatusActions = StatusActions(), IsPaid = Paid, CustomerPhone = CustomerPhone,
            DeliveryAddress = Delivery?.Address, DeliveryNotes = Delivery?.Notes, DiscountPercent = DiscountPercent, CustomerEmail = CustomerEmail,
            Delivery = Delivery,
        };
    }
}
