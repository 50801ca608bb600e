// Stand-in for the ElbeVio restaurant backend: its in-memory state (venue, catalog, devices, sales,
// cash, customers, stock) and the rules the /api/pos/v1 routes apply to it. Not the real server.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Invoicing;
using ElbeVio.Pos.Core.Numbering;
using ElbeVio.Pos.Core.Permissions;
using ElbeVio.Pos.Core.Tax;

namespace ElbeVio.Pos.Stubs;

/// <summary>An error answered with the contract's envelope {"error":{code,message,details}}.</summary>
public sealed class ApiError(int status, string code, string message, JsonObject? details = null) : Exception(message)
{
    public int Status { get; } = status;
    public string Code { get; } = code;
    public JsonObject? Details { get; } = details;
}

/// <summary>A paired till.</summary>
public sealed class Device
{
    public required string Id { get; init; }
    public required string Token { get; init; }
    public required DeviceInfo Info { get; init; }
    public bool Revoked { get; set; }
    public string? CatalogEtag { get; set; }
}

/// <summary>
/// Everything the stand-in server knows. Callers hold the lock on this object around every call
/// (the host does), so the methods themselves take none.
/// </summary>
public sealed partial class PosState
{
    private static readonly JsonSerializerOptions SeedJson = new(JsonSerializerDefaults.Web) { Converters = { new JsonStringEnumConverter() } };

    private readonly CatalogRestaurant _restaurant;
    private readonly PairRestaurant _pairRestaurant;
    private readonly PosTerminal _terminal;
    private readonly CatalogSettings _settings;
    private readonly List<CatalogCategory> _categories;
    private readonly List<CatalogProduct> _products;
    private readonly List<CatalogModifierGroup> _modifierGroups;
    private readonly List<CatalogRoom> _rooms;
    private readonly List<CatalogTable> _tables;
    private readonly List<CatalogUser> _users;
    private readonly Dictionary<string, (string ProductId, CatalogModifier Modifier)> _modifiers = new(StringComparer.Ordinal);
    private readonly Dictionary<string, CatalogUser> _staff = new(StringComparer.Ordinal);
    private readonly TimeZoneInfo _tz;
    private int _catalogVersion = 1;
    private DateTimeOffset _catalogChangedAt;

    private readonly Dictionary<string, Device> _devices = new(StringComparer.Ordinal);
    private readonly Dictionary<string, (Sale Sale, SaleResult Result)> _sales = new(StringComparer.Ordinal);
    private readonly Dictionary<string, CashResult> _cashEvents = new(StringComparer.Ordinal);
    private readonly Dictionary<string, bool> _cashSessions = new(StringComparer.Ordinal); // id → closed
    private readonly Dictionary<string, Customer> _customers = new(StringComparer.Ordinal);
    private readonly Dictionary<string, (double Quantity, double? Alert)> _productStock = new(StringComparer.Ordinal);
    private readonly List<Ingredient> _ingredients;
    private readonly Dictionary<string, Dictionary<string, double>> _recipes;
    private int _stockVersion = 1;

    public PosState(string seedPath, string? pairingCode = null)
    {
        var seed = JsonNode.Parse(File.ReadAllText(seedPath))!.AsObject();
        T Read<T>(string key) => seed[key].Deserialize<T>(SeedJson) ?? throw new InvalidDataException("Falta '" + key + "' en " + seedPath);

        PairingCode = pairingCode ?? RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6", CultureInfo.InvariantCulture);
        _restaurant = Read<CatalogRestaurant>("restaurant");
        _pairRestaurant = new PairRestaurant
        {
            Id = _restaurant.Id, Slug = (string?)seed["slug"] ?? _restaurant.Id, Name = _restaurant.Name,
            LegalName = _restaurant.LegalName, Cif = _restaurant.Cif,
        };
        var terminal = seed["terminal"]!;
        var seriesCode = (string)terminal["seriesCode"]!;
        _terminal = new PosTerminal
        {
            Id = (string)terminal["id"]!, Name = (string)terminal["name"]!, Kind = (string?)terminal["kind"] ?? "POS",
            SeriesCode = seriesCode, InstallationNumber = (string)terminal["installationNumber"]!,
            Series = InvoiceNumbering.TerminalSeriesSet(seriesCode),
        };
        _settings = Read<CatalogSettings>("settings");
        _categories = Read<List<CatalogCategory>>("categories");
        _products = Read<List<CatalogProduct>>("products");
        _modifierGroups = Read<List<CatalogModifierGroup>>("modifierGroups");
        _rooms = Read<List<CatalogRoom>>("rooms");
        _tables = Read<List<CatalogTable>>("tables");
        foreach (var group in _modifierGroups)
        {
            foreach (var modifier in group.Modifiers)
            {
                _modifiers[modifier.Id] = (group.ProductId, modifier);
            }
        }

        // The catalog carries bcrypt hashes of the seed's PINs and, where the seed lists none, the
        // role's default permissions.
        var users = new List<CatalogUser>();
        foreach (var node in seed["users"]!.AsArray())
        {
            var user = node!.AsObject().DeepClone().AsObject();
            var pin = (string?)user["pin"] ?? throw new InvalidDataException("Usuario sin PIN en " + seedPath);
            user.Remove("pin");
            user["pinHash"] = BCrypt.Net.BCrypt.HashPassword(pin, 10);
            if (user["permissions"] is null)
            {
                var role = Enum.Parse<TpvRole>((string)user["role"]!, ignoreCase: true);
                user["permissions"] = new JsonArray(TpvPermissions.For(role).Select(a => (JsonNode)TpvPermissions.ToWire(a)).ToArray());
            }
            var catalogUser = user.Deserialize<CatalogUser>(SeedJson)!;
            users.Add(catalogUser);
            _staff[catalogUser.Id] = catalogUser;
        }
        _users = users;

        foreach (var customer in Read<List<Customer>>("customers"))
        {
            _customers[customer.Id] = customer;
        }
        foreach (var stock in seed["productStock"]?.AsArray() ?? [])
        {
            _productStock[(string)stock!["productId"]!] = ((double)stock["stockQuantity"]!, (double?)stock["lowStockAlert"]);
        }
        _ingredients = seed["ingredients"]?.Deserialize<List<Ingredient>>(SeedJson) ?? [];
        _recipes = seed["recipes"]?.Deserialize<Dictionary<string, Dictionary<string, double>>>(SeedJson) ?? [];

        try { _tz = TimeZoneInfo.FindSystemTimeZoneById(_restaurant.Timezone); }
        catch (TimeZoneNotFoundException) { _tz = TimeZoneInfo.Local; }
        _catalogChangedAt = Now;
    }

    /// <summary>The 6-digit code that pairs a till.</summary>
    public string PairingCode { get; }

    /// <summary>The oldest till version the server still serves in full (heartbeat minAppVersion).</summary>
    public string MinAppVersion { get; set; } = "0.0.0";

    /// <summary>Raised for each stream event: (event name, JSON data, device id or null for every device).</summary>
    public event Action<string, string, string?>? Published;

    /// <summary>The venue's local time now.</summary>
    public DateTimeOffset Now => TimeZoneInfo.ConvertTime(DateTimeOffset.UtcNow, _tz);

    /// <summary>The catalog's ETag exactly as the ETag header carries it (quotes included).</summary>
    public string CatalogEtag => "\"catalog-" + _catalogVersion.ToString(CultureInfo.InvariantCulture) + "\"";

    public string StockEtag => "\"stock-" + _stockVersion.ToString(CultureInfo.InvariantCulture) + "\"";

    public IReadOnlyCollection<Device> Devices => _devices.Values;

    private void Publish<T>(string name, T payload, string? deviceId = null) => Published?.Invoke(name, PosJson.Serialize(payload), deviceId);

    private void OrdersChanged(string? orderId, string? reason = null) =>
        Publish(PosStreamEvents.OrdersChanged, new OrdersChangedPayload { OrderId = orderId, Reason = reason });

    private static string NewId(string prefix) => prefix + "_" + Guid.NewGuid().ToString("N")[..12];

    /// <summary>The wire name of a contract enum (as PosJson writes it), e.g. SaleOrderType.Table → "TABLE".</summary>
    private static string Wire<T>(T value) where T : struct, Enum => PosJson.Serialize(value).Trim('"');

    internal static ApiError Validation(string message) => new(400, PosErrorCodes.ValidationError, message);

    private static ApiError NotFound(string message) => new(404, PosErrorCodes.NotFound, message);

    private static ApiError Unprocessable(string reason, string message) =>
        new(422, PosErrorCodes.Unprocessable, message, new JsonObject { ["reason"] = reason });

    // ------------------------------------------------------------------ devices

    public PairResponse Pair(PairRequest request)
    {
        if (!string.Equals(request.PairingCode, PairingCode, StringComparison.Ordinal))
        {
            throw new ApiError(400, PosErrorCodes.PairingCodeInvalid, "Código de emparejamiento incorrecto o caducado.");
        }
        var device = new Device { Id = NewId("dev"), Token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)), Info = request.Device };
        _devices[device.Token] = device;
        return new PairResponse
        {
            DeviceId = device.Id, DeviceToken = device.Token, Terminal = _terminal, Restaurant = _pairRestaurant,
            ServerTime = Now, Resume = Resume(),
        };
    }

    /// <summary>The device behind a Bearer token; DEVICE_REVOKED once revoked.</summary>
    public Device Authenticate(string? token)
    {
        if (token is null || !_devices.TryGetValue(token, out var device))
        {
            throw new ApiError(401, PosErrorCodes.Unauthorized, "Token de dispositivo desconocido.");
        }
        if (device.Revoked)
        {
            throw new ApiError(401, PosErrorCodes.DeviceRevoked, "Este dispositivo ha sido revocado en el panel.");
        }
        return device;
    }

    /// <summary>Revokes one device, or every device when <paramref name="deviceId"/> is null.</summary>
    public IReadOnlyList<string> Revoke(string? deviceId)
    {
        var revoked = _devices.Values.Where(d => !d.Revoked && (deviceId is null || d.Id == deviceId)).ToList();
        if (deviceId is not null && revoked.Count == 0)
        {
            throw NotFound("Dispositivo desconocido o ya revocado: " + deviceId);
        }
        foreach (var device in revoked)
        {
            device.Revoked = true;
            Published?.Invoke(PosStreamEvents.DeviceRevoked, "{}", device.Id);
        }
        return revoked.Select(d => d.Id).ToList();
    }

    public HeartbeatResponse Heartbeat(Device device)
    {
        // A device that last fetched an older catalog is told to fetch it again.
        var commands = device.CatalogEtag is { } seen && seen != CatalogEtag ? new[] { HeartbeatCommands.ResyncCatalog } : [];
        return new HeartbeatResponse
        {
            ServerTime = Now, CatalogEtag = CatalogEtag, MinAppVersion = MinAppVersion, Commands = commands, Resume = Resume()!,
        };
    }

    /// <summary>What this server holds of the terminal's numbering: the last accepted number of each
    /// series and year, and the newest record of its Verifactu chain. Null before any sale.</summary>
    private TerminalResume? Resume()
    {
        var sales = _sales.Values.Select(s => s.Sale).Where(s => s.Verifactu.InstallationNumber == _terminal.InstallationNumber).ToList();
        if (sales.Count == 0)
        {
            return null;
        }
        var last = sales.MaxBy(s => s.Verifactu.ChainSequence)!;
        return new TerminalResume
        {
            Counters = sales.GroupBy(s => (s.Invoice.Series, s.Invoice.FiscalYear))
                .Select(g => new TerminalResumeCounter { Series = g.Key.Series, FiscalYear = g.Key.FiscalYear, LastSequence = g.Max(s => s.Invoice.Sequence) })
                .ToList(),
            Chain = new TerminalResumeChain
            {
                LastChainSequence = last.Verifactu.ChainSequence, LastHash = last.Verifactu.Hash, LastInvoiceNumber = last.Invoice.Number,
                LastInvoiceDate = last.Invoice.IssuedAt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                LastGeneratedAt = last.Verifactu.GeneratedAtTz,
            },
        };
    }

    // ------------------------------------------------------------------ catalog

    /// <summary>The catalog as the paired terminal sees it; image URLs point at <paramref name="baseUrl"/>.</summary>
    public CatalogResponse Catalog(string baseUrl) => new()
    {
        Restaurant = _restaurant,
        Terminal = _terminal,
        Categories = _categories.Select(c => c with { ImageUrl = $"{baseUrl}/images/categories/{Uri.EscapeDataString(c.Id)}.png" }).ToList(),
        Products = _products.Select(p => p with { ImageUrl = $"{baseUrl}/images/products/{Uri.EscapeDataString(p.Id)}.png" }).ToList(),
        ModifierGroups = _modifierGroups,
        Rooms = _rooms,
        Tables = _tables,
        Users = _users,
        Settings = _settings,
        Version = _catalogVersion,
        GeneratedAt = _catalogChangedAt,
    };

    /// <summary>The colour of a catalog image: the category's own, or its product's category's.</summary>
    public string? ImageColor(string kind, string id) => kind switch
    {
        "categories" => _categories.FirstOrDefault(c => c.Id == id) is { } c ? c.Color ?? "" : null,
        "products" => _products.FirstOrDefault(p => p.Id == id) is { } p ? _categories.FirstOrDefault(c => c.Id == p.CategoryId)?.Color ?? "" : null,
        _ => null,
    };

    /// <summary>Stand-in for a price change made in the venue's back office.</summary>
    public CatalogProduct ChangePrice(string productId, long priceCents)
    {
        var index = _products.FindIndex(p => p.Id == productId);
        if (index < 0)
        {
            throw NotFound("Producto desconocido: " + productId);
        }
        if (priceCents is < 0 or > ContractLimits.MaxAbsCents)
        {
            throw Validation("Precio fuera de rango.");
        }
        _products[index] = _products[index] with { PriceCents = priceCents };
        _catalogVersion++;
        _catalogChangedAt = Now;
        Publish(PosStreamEvents.CatalogChanged, new CatalogChangedPayload { Etag = CatalogEtag });
        return _products[index];
    }

    private CatalogProduct Product(string productId) =>
        _products.FirstOrDefault(p => p.Id == productId) ?? throw Validation("Producto desconocido: " + productId);

    private static long UnitPrice(CatalogProduct product) =>
        product.IsOffer && product.OfferPriceCents is { } offer ? offer : product.PriceCents;

    private CatalogTable Table(string tableId) =>
        _tables.FirstOrDefault(t => t.Id == tableId && t.IsActive) ?? throw Validation("Mesa desconocida: " + tableId);

    /// <summary>The acting TPV user; FORBIDDEN (reason ROLE) when the role lacks <paramref name="action"/>.</summary>
    private string Staff(string tpvUserId, TpvAction? action = null)
    {
        if (!_staff.TryGetValue(tpvUserId, out var user) || !user.IsActive)
        {
            throw Validation("Usuario del TPV desconocido o inactivo: " + tpvUserId);
        }
        if (action is { } needed && !TpvPermissions.Can(user.Permissions, needed))
        {
            throw new ApiError(403, PosErrorCodes.Forbidden, $"{user.Name} no tiene permiso ({TpvPermissions.ToWire(needed)}).",
                new JsonObject { ["reason"] = "ROLE" });
        }
        return user.Name;
    }

    // ------------------------------------------------------------------ sales

    public SalesBatchResponse PostSales(JsonElement body)
    {
        if (!body.TryGetProperty("sales", out var items) || items.ValueKind != JsonValueKind.Array)
        {
            throw Validation("Falta la lista 'sales'.");
        }
        if (items.GetArrayLength() > ContractLimits.SalesBatchMax)
        {
            throw Validation($"Como mucho {ContractLimits.SalesBatchMax} ventas por lote.");
        }
        var results = new List<SaleResult>();
        foreach (var item in items.EnumerateArray())
        {
            var saleId = item.ValueKind == JsonValueKind.Object && item.TryGetProperty("saleId", out var id) && id.ValueKind == JsonValueKind.String
                ? id.GetString()! : "";
            try
            {
                results.Add(AcceptSale(PosJson.Deserialize<Sale>(item.GetRawText())));
            }
            catch (JsonException ex)
            {
                results.Add(Rejected(saleId, PosErrorCodes.ValidationError, "Venta ilegible: " + ex.Message));
            }
            catch (ApiError ex)
            {
                results.Add(Rejected(saleId, ex.Code, ex.Message, ex.Details));
            }
        }
        return new SalesBatchResponse { Results = results, ServerTime = Now };
    }

    private static SaleResult Rejected(string saleId, string code, string message, JsonObject? details = null) => new()
    {
        SaleId = saleId, Status = BatchItemStatus.Rejected,
        Error = new ItemError { Code = code, Message = message, Details = ToElement(details) },
    };

    internal static JsonElement? ToElement(JsonNode? node) =>
        node is null ? null : JsonDocument.Parse(node.ToJsonString()).RootElement.Clone();

    private SaleResult AcceptSale(Sale sale)
    {
        if (_sales.TryGetValue(sale.SaleId, out var known))
        {
            return known.Result with { Status = BatchItemStatus.Duplicate };
        }
        var series = _terminal.Series;
        if (sale.Invoice.Series != series.Simplified && sale.Invoice.Series != series.Complete && sale.Invoice.Series != series.Rectifying)
        {
            throw new ApiError(422, PosErrorCodes.InvoiceSeriesMismatch, $"La serie {sale.Invoice.Series} no es de este terminal.");
        }
        if (_sales.Values.Any(s => s.Sale.Invoice.Number == sale.Invoice.Number))
        {
            throw new ApiError(409, PosErrorCodes.InvoiceNumberConflict, $"La factura {sale.Invoice.Number} ya existe con otra venta.");
        }
        if (sale.Lines is null || sale.Lines.Count == 0 || sale.Lines.Count > ContractLimits.MaxSaleLines)
        {
            throw Validation("La venta no tiene líneas válidas.");
        }

        var warnings = new List<string>();
        var chain = _sales.Values.Select(s => s.Sale.Verifactu).Where(v => v.InstallationNumber == sale.Verifactu.InstallationNumber)
            .MaxBy(v => v.ChainSequence);
        if (chain is not null && sale.Verifactu.ChainSequence != chain.ChainSequence + 1)
        {
            warnings.Add(SaleWarningCodes.ChainGap);
        }
        if (chain is not null && sale.Verifactu.ChainSequence == chain.ChainSequence + 1 && sale.Verifactu.PreviousHash != chain.Hash)
        {
            warnings.Add(SaleWarningCodes.PreviousHashMismatch);
        }
        if (!_cashSessions.TryGetValue(sale.CashSessionId, out var closed))
        {
            warnings.Add(SaleWarningCodes.CashSessionUnknown);
        }
        else if (closed)
        {
            warnings.Add(SaleWarningCodes.CashSessionClosed);
        }
        if (!_staff.ContainsKey(sale.TpvUserId))
        {
            warnings.Add(SaleWarningCodes.UserUnknown);
        }
        if (sale.Lines.Any(l => l.ProductId is { } p && _products.All(x => x.Id != p)))
        {
            warnings.Add(SaleWarningCodes.UnknownProduct);
        }
        if (sale.TableId is { } table && _tables.All(t => t.Id != table))
        {
            warnings.Add(SaleWarningCodes.UnknownTable);
        }

        Order order;
        if (sale.Kind == SaleKind.Refund)
        {
            order = RefundOrderFor(sale, warnings);
        }
        else if (sale.ServerOrderId is { } serverOrderId)
        {
            // The online charge of an order held here: the sale pays it.
            order = _orders.GetValueOrDefault(serverOrderId) ?? throw NotFound("Pedido desconocido: " + serverOrderId);
            if (order.Paid || order.Status == "CANCELLED")
            {
                throw new ApiError(409, PosErrorCodes.OrderConflict, $"El pedido #{order.Number} ya está cobrado o anulado.",
                    new JsonObject { ["reason"] = AccountConflictReasons.NotOpen });
            }
            order.PayWith(sale, _terminal.Id);
            Touch(order);
        }
        else
        {
            order = NewOrder(Wire(sale.OrderType), OrderChannels.Pos, sale.TpvUserId);
            order.TableId = sale.TableId;
            order.TableName = sale.TableId is { } t ? _tables.FirstOrDefault(x => x.Id == t)?.Name : null;
            order.CreatedAt = sale.IssuedAt;
            order.CustomerId = sale.Customer?.CustomerId;
            order.CustomerName = sale.Customer?.Name;
            order.CustomerPhone = sale.Customer?.Phone;
            order.Lines.AddRange(sale.Lines.Select(l => new OpenOrderLine
            {
                Id = l.LineId, ProductId = l.ProductId, Name = l.Name, Quantity = l.Quantity, UnitPriceCents = l.UnitPriceCents,
                TaxRate = l.TaxRate, Notes = l.Notes, TotalCents = l.TotalCents, SentToKitchen = sale.Kitchen?.Send == true,
                Modifiers = (l.Modifiers ?? []).Select(m => new OpenOrderLineModifier { ModifierId = m.ModifierId, Name = m.Name, PriceCents = m.PriceCents }).ToList(),
            }));
            order.FixedDiscountCents = sale.DiscountCents;
            order.PayWith(sale, _terminal.Id);
            OrdersChanged(order.Id);
        }

        // Stock goes down with what is sold and back up with what is refunded.
        var sign = sale.Kind == SaleKind.Refund ? 1 : -1;
        foreach (var line in sale.Lines.Where(l => l.ProductId is not null))
        {
            MoveStock(line.ProductId!, sign * Math.Abs(line.Quantity));
        }

        var result = new SaleResult
        {
            SaleId = sale.SaleId, Status = BatchItemStatus.Created, OrderId = order.Id, OrderNumber = order.Number,
            InvoiceNumber = sale.Invoice.Number, Warnings = warnings.Count > 0 ? warnings : null,
        };
        _sales[sale.SaleId] = (sale, result);
        return result;
    }

    /// <summary>A refund (credit note) issued on the till: the original order records what came back.</summary>
    private Order RefundOrderFor(Sale refund, List<string> warnings)
    {
        var original = refund.OriginalSaleId is { } id && _sales.TryGetValue(id, out var sold) ? _orders.GetValueOrDefault(sold.Result.OrderId!) : null;
        if (original is null)
        {
            warnings.Add(SaleWarningCodes.OriginalSaleUnknown);
        }
        var credit = NewOrder(original?.Type ?? Wire(refund.OrderType), OrderChannels.Pos, refund.TpvUserId);
        credit.CreatedAt = refund.IssuedAt;
        credit.TableName = original?.TableName;
        credit.Lines.AddRange(refund.Lines.Select(l => new OpenOrderLine
        {
            Id = l.LineId, ProductId = l.ProductId, Name = l.Name, Quantity = Math.Abs(l.Quantity), UnitPriceCents = l.UnitPriceCents,
            TaxRate = l.TaxRate, TotalCents = -Math.Abs(l.TotalCents),
        }));
        credit.FixedDiscountCents = -Math.Abs(refund.DiscountCents);
        credit.PayWith(refund with { TotalCents = -Math.Abs(refund.TotalCents), TipCents = -Math.Abs(refund.TipCents) }, _terminal.Id);
        credit.Status = "REFUNDED";
        if (original is not null)
        {
            original.RefundedCents += Math.Abs(refund.TotalCents);
            foreach (var line in refund.Lines)
            {
                var match = original.Lines.FirstOrDefault(o => o.ProductId == line.ProductId && o.Name == line.Name
                    && original.RefundedQuantity(o.Id) < o.Quantity);
                if (match is not null)
                {
                    original.Refunded[match.Id] = Math.Min(match.Quantity, original.RefundedQuantity(match.Id) + Math.Abs(line.Quantity));
                }
            }
            if (original.RefundedCents >= original.Total)
            {
                original.Status = "REFUNDED";
            }
            Touch(original);
        }
        OrdersChanged(credit.Id);
        return credit;
    }

    /// <summary>The lookup after an uncertain charge: NOT_FOUND when unknown or when number or hash differ.</summary>
    public SaleLookupResponse LookupSale(string saleId, string? invoiceNumber, string? hash)
    {
        if (!_sales.TryGetValue(saleId, out var known)
            || invoiceNumber is not null && invoiceNumber != known.Sale.Invoice.Number
            || hash is not null && hash != known.Sale.Verifactu.Hash)
        {
            throw NotFound("Venta desconocida: " + saleId);
        }
        return new SaleLookupResponse { Result = known.Result with { Status = BatchItemStatus.Duplicate }, ServerTime = Now };
    }

    // ------------------------------------------------------------------ cash

    public CashBatchResponse PostCash(JsonElement body)
    {
        if (!body.TryGetProperty("events", out var items) || items.ValueKind != JsonValueKind.Array)
        {
            throw Validation("Falta la lista 'events'.");
        }
        if (items.GetArrayLength() > ContractLimits.CashBatchMax)
        {
            throw Validation($"Como mucho {ContractLimits.CashBatchMax} movimientos por lote.");
        }
        var results = new List<CashResult>();
        foreach (var item in items.EnumerateArray())
        {
            results.Add(AcceptCash(item));
        }
        return new CashBatchResponse { Results = results, ServerTime = Now };
    }

    private CashResult AcceptCash(JsonElement item)
    {
        string? Text(JsonElement e, string name) =>
            e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
        var eventId = Text(item, "eventId") ?? "";
        var sessionId = Text(item, "cashSessionId");
        CashResult Reject(string code, string message) => new()
        {
            EventId = eventId, Status = BatchItemStatus.Rejected, SessionId = sessionId,
            Error = new ItemError { Code = code, Message = message },
        };
        if (eventId.Length == 0 || sessionId is null)
        {
            return Reject(PosErrorCodes.ValidationError, "Movimiento de caja sin eventId o cashSessionId.");
        }
        if (_cashEvents.TryGetValue(eventId, out var known))
        {
            return known with { Status = BatchItemStatus.Duplicate };
        }
        // The type is read from its discriminator, or else from the part the event carries.
        var type = Text(item, "type")?.ToUpperInvariant()
            ?? (item.TryGetProperty("openingCents", out _) ? "OPEN" : item.TryGetProperty("movement", out _) ? "MOVEMENT"
                : item.TryGetProperty("close", out _) ? "CLOSE" : null);
        var warnings = new List<string>();
        switch (type)
        {
            case "OPEN":
                if (_cashSessions.ContainsKey(sessionId))
                {
                    return Reject(PosErrorCodes.CashSessionConflict, "La sesión de caja ya estaba abierta.");
                }
                _cashSessions[sessionId] = false;
                break;
            case "MOVEMENT" or "CLOSE":
                if (!_cashSessions.TryGetValue(sessionId, out var closed))
                {
                    // Retryable: the opening may still be on its way.
                    return Reject(PosErrorCodes.CashSessionConflict, "Sesión de caja desconocida: falta su apertura.");
                }
                if (closed)
                {
                    warnings.Add(CashWarningCodes.CashSessionClosed);
                }
                if (type == "CLOSE")
                {
                    _cashSessions[sessionId] = true;
                }
                break;
            default:
                return Reject(PosErrorCodes.ValidationError, "Tipo de movimiento de caja desconocido.");
        }
        var result = new CashResult
        {
            EventId = eventId, Status = BatchItemStatus.Created, SessionId = sessionId, Warnings = warnings.Count > 0 ? warnings : null,
        };
        _cashEvents[eventId] = result;
        return result;
    }

    // ------------------------------------------------------------------ stock

    private void MoveStock(string productId, int quantity)
    {
        if (_productStock.TryGetValue(productId, out var stock))
        {
            _productStock[productId] = (stock.Quantity + quantity, stock.Alert);
        }
        foreach (var (ingredientId, perUnit) in _recipes.GetValueOrDefault(productId) ?? [])
        {
            if (_ingredients.FirstOrDefault(i => i.Id == ingredientId) is { } ingredient)
            {
                ingredient.StockQuantity = Math.Round(ingredient.StockQuantity + perUnit * quantity, 3);
            }
        }
        _stockVersion++;
    }

    public ProductStockResponse ProductStock() => new()
    {
        Products = _productStock.Select(p => new ProductStock { ProductId = p.Key, StockQuantity = p.Value.Quantity, LowStockAlert = p.Value.Alert }).ToList(),
        ServerTime = Now,
    };

    public LowStockResponse LowStock() => new()
    {
        Ingredients = _ingredients.Where(i => i.StockQuantity <= i.LowStockAlert)
            .Select(i => new LowStockIngredient { Id = i.Id, Name = i.Name, Unit = i.Unit, StockQuantity = i.StockQuantity, LowStockAlert = i.LowStockAlert })
            .ToList(),
        ServerTime = Now,
    };

    private sealed class Ingredient
    {
        public required string Id { get; init; }
        public required string Name { get; init; }
        public string Unit { get; init; } = "";
        public double StockQuantity { get; set; }
        public double LowStockAlert { get; init; }
    }

    // ------------------------------------------------------------------ customers

    public CustomerSearchResponse SearchCustomers(string? query)
    {
        var q = (query ?? "").Trim();
        var found = q.Length < 2 ? [] : _customers.Values
            .Where(c => new[] { c.Name, c.Phone, c.Email, c.FiscalName, c.FiscalNif }.Any(v => v?.Contains(q, StringComparison.OrdinalIgnoreCase) == true))
            .OrderBy(c => c.Name, StringComparer.CurrentCulture)
            .Take(20)
            .Select(c => c.ToResult())
            .ToList();
        return new CustomerSearchResponse { Customers = found, ServerTime = Now };
    }

    public CreateCustomerResponse CreateCustomer(CreateCustomerRequest request) => Idempotent(request.ClientRequestId, PosJson.Serialize(request), () =>
    {
        Staff(request.TpvUserId);
        var nif = CleanNif(request.FiscalNif);
        if (string.IsNullOrWhiteSpace(request.Name) && string.IsNullOrWhiteSpace(request.FiscalName))
        {
            throw Validation("El cliente necesita un nombre.");
        }
        // An existing NIF (or else phone) gives back the customer already on file.
        var existing = nif is not null ? _customers.Values.FirstOrDefault(c => c.FiscalNif == nif) : null;
        existing ??= Clean(request.Phone) is { } phone ? _customers.Values.FirstOrDefault(c => c.Phone == phone) : null;
        if (existing is not null)
        {
            return new CreateCustomerResponse { Customer = existing.ToResult(), Existing = true, ServerTime = Now };
        }
        var customer = new Customer
        {
            Id = NewId("cus"), Name = Clean(request.Name) ?? Clean(request.FiscalName), Phone = Clean(request.Phone), Email = Clean(request.Email),
            FiscalName = Clean(request.FiscalName), FiscalNif = nif, FiscalAddress = Clean(request.FiscalAddress),
        };
        _customers[customer.Id] = customer;
        return new CreateCustomerResponse { Customer = customer.ToResult(), Existing = false, ServerTime = Now };
    }, r => r with { ServerTime = Now });

    public UpdateCustomerResponse UpdateCustomer(string customerId, UpdateCustomerRequest request)
    {
        Staff(request.TpvUserId);
        var customer = _customers.GetValueOrDefault(customerId) ?? throw NotFound("Cliente desconocido: " + customerId);
        if (CleanNif(request.FiscalNif) is { } nif)
        {
            if (customer.FiscalNif is { } held && held != nif)
            {
                throw Unprocessable(CustomerRejectionReasons.NifMismatch, "La ficha ya tiene otro NIF.");
            }
            if (_customers.Values.Any(c => c.Id != customer.Id && c.FiscalNif == nif))
            {
                throw Unprocessable(CustomerRejectionReasons.NifInUse, "Ese NIF ya es de otra ficha.");
            }
            customer.FiscalNif = nif;
        }
        customer.FiscalName = Clean(request.FiscalName) ?? customer.FiscalName;
        customer.FiscalAddress = Clean(request.FiscalAddress) ?? customer.FiscalAddress;
        return new UpdateCustomerResponse { Customer = customer.ToResult(), ServerTime = Now };
    }

    private static string? Clean(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>A Spanish tax id in its clean form; NIF_INVALID when it doesn't validate.</summary>
    private static string? CleanNif(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
        {
            return null;
        }
        var result = TaxIdValidator.Validate(raw);
        return result.IsValid ? result.Value : throw Unprocessable(CustomerRejectionReasons.NifInvalid, result.Error ?? "NIF no válido.");
    }

    private sealed class Customer
    {
        public required string Id { get; init; }
        public string? Name { get; set; }
        public string? Phone { get; set; }
        public string? Email { get; set; }
        public string? FiscalName { get; set; }
        public string? FiscalNif { get; set; }
        public string? FiscalAddress { get; set; }

        public CustomerSearchResult ToResult() => new()
        {
            Id = Id, Name = Name, Email = Email, Phone = Phone, FiscalName = FiscalName, FiscalNif = FiscalNif, FiscalAddress = FiscalAddress,
        };
    }

    // ------------------------------------------------------------------ idempotency

    private readonly Dictionary<string, (string Fingerprint, object Result)> _replays = new(StringComparer.Ordinal);

    /// <summary>
    /// Runs a write once per clientRequestId: a repeat of the same request gets the stored result
    /// (marked by <paramref name="asDuplicate"/>); the same id with another request is refused.
    /// </summary>
    private T Idempotent<T>(string clientRequestId, string fingerprint, Func<T> run, Func<T, T> asDuplicate) where T : class
    {
        if (string.IsNullOrWhiteSpace(clientRequestId))
        {
            throw Validation("Falta clientRequestId.");
        }
        if (_replays.TryGetValue(clientRequestId, out var prior))
        {
            return prior.Fingerprint == fingerprint && prior.Result is T result
                ? asDuplicate(result)
                : throw Validation("Ese clientRequestId ya se usó con otra petición.");
        }
        var fresh = run();
        _replays[clientRequestId] = (fingerprint, fresh);
        return fresh;
    }

    // ------------------------------------------------------------------ helpers for orders

    /// <summary>The order's tax breakdown, with the delivery fee taxed as on its credit note.</summary>
    private static IReadOnlyList<SaleTaxBreakdownEntry> Taxes(Order order) =>
        TaxBreakdown.Compute(order.Lines.Select(l => new TaxLineInput(l.TotalCents, l.TaxRate))
            .Append(new TaxLineInput(order.DeliveryFeeCents, DeliveryFeeRate(order))), order.Discount).Entries
            .Select(e => new SaleTaxBreakdownEntry { TaxRate = e.TaxRate, BaseCents = e.BaseCents, TaxCents = e.TaxCents })
            .ToList();

    private DateOnly Day(DateTimeOffset at) => DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(at, _tz).DateTime);
}
