// Stand-in for the ElbeVio restaurant backend: the HTTP side (routes under /api/pos/v1, the SSE
// stream, catalog images, and /stub/ routes for what the venue's other channels do). Not the real server.
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using System.Threading.Channels;
using ElbeVio.Pos.Core.Contract;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http.Features;

namespace ElbeVio.Pos.Stubs;

/// <summary>
/// A running stand-in server. <c>await using var server = await PosServerHost.StartAsync("http://127.0.0.1:0");</c>
/// starts one on a free loopback port (tests); <see cref="BaseUrl"/> and <see cref="PairingCode"/> say where and how to pair.
/// </summary>
public sealed class PosServerHost : IAsyncDisposable
{
    private const string DeviceKey = "pos.device";

    private PosServerHost(WebApplication app, PosState state)
    {
        App = app;
        State = state;
        BaseUrl = app.Services.GetRequiredService<IServer>().Features.GetRequiredFeature<IServerAddressesFeature>().Addresses.First().TrimEnd('/');
    }

    public WebApplication App { get; }
    public PosState State { get; }
    public string BaseUrl { get; }
    public string PairingCode => State.PairingCode;

    /// <summary>
    /// Builds and starts the server. Settings (section "PosServer": Port, Seed, PairingCode, PingSeconds, MinAppVersion) come from
    /// <paramref name="args"/> and the environment; the other parameters override them.
    /// </summary>
    public static async Task<PosServerHost> StartAsync(string? url = null, string? seedPath = null, string? pairingCode = null,
        TimeSpan? pingInterval = null, string[]? args = null)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args ?? [], ContentRootPath = AppContext.BaseDirectory });
        var settings = builder.Configuration.GetSection("PosServer");
        builder.WebHost.UseUrls(url ?? "http://127.0.0.1:" + (settings["Port"] ?? "3000"));
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        var state = new PosState(seedPath ?? settings["Seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json"), pairingCode ?? settings["PairingCode"]);
        state.MinAppVersion = settings["MinAppVersion"] ?? state.MinAppVersion;
        var app = builder.Build();
        Map(app, state, pingInterval ?? TimeSpan.FromSeconds(settings.GetValue("PingSeconds", 15.0)));
        await app.StartAsync().ConfigureAwait(false);
        return new PosServerHost(app, state);
    }

    public async ValueTask DisposeAsync()
    {
        await App.StopAsync().ConfigureAwait(false);
        await App.DisposeAsync().ConfigureAwait(false);
    }

    private static void Map(WebApplication app, PosState state, TimeSpan ping)
    {
        var streams = new ConcurrentDictionary<Channel<(string Name, string Data)>, string>();
        state.Published += (name, data, deviceId) =>
        {
            foreach (var (channel, owner) in streams)
            {
                if (deviceId is null || deviceId == owner)
                {
                    channel.Writer.TryWrite((name, data));
                }
            }
        };

        IResult Locked(Func<object> handle)
        {
            lock (state)
            {
                try
                {
                    var result = handle();
                    return result as IResult ?? Json(result);
                }
                catch (ApiError error)
                {
                    return Fail(error);
                }
            }
        }

        // These two answer the request themselves: a lambda of HttpContext returning a Task binds as a
        // RequestDelegate, which would drop a returned IResult.
        async Task Body<T>(HttpContext c, Func<T, object> handle)
        {
            IResult result;
            try
            {
                var request = await PosJson.DeserializeAsync<T>(c.Request.Body, c.RequestAborted).ConfigureAwait(false)
                    ?? throw new JsonException("cuerpo vacío");
                result = Locked(() => handle(request));
            }
            catch (Exception ex) when (ex is JsonException or NotSupportedException)
            {
                result = Fail(PosState.Validation("Cuerpo ilegible: " + ex.Message));
            }
            await result.ExecuteAsync(c).ConfigureAwait(false);
        }

        async Task Element(HttpContext c, Func<JsonElement, object> handle)
        {
            IResult result;
            try
            {
                using var document = await JsonDocument.ParseAsync(c.Request.Body, default, c.RequestAborted).ConfigureAwait(false);
                var body = document.RootElement.Clone();
                result = body.ValueKind == JsonValueKind.Object ? Locked(() => handle(body)) : Fail(PosState.Validation("Se esperaba un objeto JSON."));
            }
            catch (JsonException ex)
            {
                result = Fail(PosState.Validation("Cuerpo ilegible: " + ex.Message));
            }
            await result.ExecuteAsync(c).ConfigureAwait(false);
        }

        static Device Dev(HttpContext c) => (Device)c.Items[DeviceKey]!;
        static string Base(HttpContext c) => c.Request.Scheme + "://" + c.Request.Host;

        // Every call but pairing carries the device token.
        app.Use(async (c, next) =>
        {
            if (c.Request.Path.StartsWithSegments("/api/pos/v1") && !c.Request.Path.StartsWithSegments("/api/pos/v1/devices/pair"))
            {
                var header = c.Request.Headers.Authorization.ToString();
                var token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header[7..].Trim() : null;
                IResult? refused = null;
                lock (state)
                {
                    try { c.Items[DeviceKey] = state.Authenticate(token); }
                    catch (ApiError error) { refused = Fail(error); }
                }
                if (refused is not null)
                {
                    await refused.ExecuteAsync(c).ConfigureAwait(false);
                    return;
                }
            }
            await next(c).ConfigureAwait(false);
        });

        var api = app.MapGroup("/api/pos/v1");
        api.MapPost("devices/pair", (HttpContext c) => Body<PairRequest>(c, state.Pair));
        api.MapPost("heartbeat", (HttpContext c) => Body<HeartbeatRequest>(c, _ => state.Heartbeat(Dev(c))));
        api.MapGet("catalog", (HttpContext c) => Locked(() =>
        {
            var etag = state.CatalogEtag;
            Dev(c).CatalogEtag = etag;
            c.Response.Headers.ETag = etag;
            return c.Request.Headers.IfNoneMatch.ToString() == etag ? Results.StatusCode(304) : state.Catalog(Base(c));
        }));
        api.MapPost("sales/batch", (HttpContext c) => Element(c, state.PostSales));
        api.MapGet("sales/{saleId}", (string saleId, string? invoiceNumber, string? hash) => Locked(() => state.LookupSale(saleId, invoiceNumber, hash)));
        api.MapPost("cash/batch", (HttpContext c) => Element(c, state.PostCash));

        api.MapGet("orders/open", () => Locked(state.OpenOrders));
        api.MapGet("orders/history", (string? date) => Locked(() => state.History(date)));
        api.MapPost("orders/{orderId}/status", (HttpContext c, string orderId) => Body<UpdateOrderStatusRequest>(c, r => state.UpdateStatus(orderId, r)));
        api.MapPost("orders/{orderId}/cancel", (HttpContext c, string orderId) => Body<CancelOrderRequest>(c, r => state.CancelOrder(orderId, r)));
        api.MapPost("orders/{orderId}/lines/{itemId}/cancel", (HttpContext c, string orderId, string itemId) =>
            Body<CancelOrderLineRequest>(c, r => state.CancelOrderLine(orderId, itemId, r)));
        api.MapPost("orders/{orderId}/invoice", (HttpContext c, string orderId) => Body<InvoiceOrderRequest>(c, r => state.InvoiceOrder(orderId, r)));
        api.MapGet("orders/{orderId}/ticket", (string orderId) => Locked(() => state.GetTicket(orderId)));

        api.MapPost("accounts", (HttpContext c) => Body<OpenAccountRequest>(c, state.OpenAccount));
        api.MapGet("accounts/{orderId}", (string orderId) => Locked(() => state.GetAccount(orderId)));
        api.MapPatch("accounts/{orderId}", (HttpContext c, string orderId) => Element(c, b => state.UpdateAccount(orderId, b)));
        api.MapPost("accounts/{orderId}/rounds", (HttpContext c, string orderId) => Body<AddRoundRequest>(c, r => state.AddRound(orderId, r)));
        api.MapPost("accounts/{orderId}/lines/{itemId}/remove", (HttpContext c, string orderId, string itemId) =>
            Body<RemoveLineRequest>(c, r => state.RemoveLine(orderId, itemId, r)));
        api.MapPost("accounts/{orderId}/fire", (HttpContext c, string orderId) => Body<FireCourseRequest>(c, r => state.FireCourse(orderId, r)));
        api.MapPost("accounts/{orderId}/move", (HttpContext c, string orderId) => Body<MoveAccountRequest>(c, r => state.MoveAccount(orderId, r)));
        api.MapPost("accounts/{orderId}/bill", (HttpContext c, string orderId) => Body<PreBillRequest>(c, r => state.PreBill(orderId, r)));

        api.MapGet("customers", (string? q) => Locked(() => state.SearchCustomers(q)));
        api.MapPost("customers", (HttpContext c) => Body<CreateCustomerRequest>(c, state.CreateCustomer));
        api.MapPatch("customers/{customerId}", (HttpContext c, string customerId) => Body<UpdateCustomerRequest>(c, r => state.UpdateCustomer(customerId, r)));

        api.MapGet("low-stock", () => Locked(state.LowStock));
        api.MapGet("stock", (HttpContext c) => Locked(() =>
        {
            var etag = state.StockEtag;
            c.Response.Headers.ETag = etag;
            return c.Request.Headers.IfNoneMatch.ToString() == etag ? Results.StatusCode(304) : state.ProductStock();
        }));

        api.MapGet("stream", async (HttpContext c, IHostApplicationLifetime life) =>
        {
            var device = Dev(c);
            var channel = Channel.CreateUnbounded<(string Name, string Data)>();
            streams[channel] = device.Id;
            try
            {
                c.Response.ContentType = "text/event-stream";
                c.Response.Headers.CacheControl = "no-cache";
                c.Features.Get<IHttpResponseBodyFeature>()?.DisableBuffering();
                using var stop = CancellationTokenSource.CreateLinkedTokenSource(c.RequestAborted, life.ApplicationStopping);
                await c.Response.WriteAsync(":connected\n\n", stop.Token).ConfigureAwait(false);
                await c.Response.Body.FlushAsync(stop.Token).ConfigureAwait(false);
                while (true)
                {
                    // Whatever happens first: an event for this device, or the ping that keeps the line alive.
                    (string Name, string Data) next;
                    using (var quiet = CancellationTokenSource.CreateLinkedTokenSource(stop.Token))
                    {
                        quiet.CancelAfter(ping);
                        try { next = await channel.Reader.ReadAsync(quiet.Token).ConfigureAwait(false); }
                        catch (OperationCanceledException) when (!stop.IsCancellationRequested)
                        {
                            lock (state) next = (PosStreamEvents.Ping, PosJson.Serialize(new PingPayload { ServerTime = state.Now }));
                        }
                    }
                    await c.Response.WriteAsync($"event: {next.Name}\ndata: {next.Data}\n\n", stop.Token).ConfigureAwait(false);
                    await c.Response.Body.FlushAsync(stop.Token).ConfigureAwait(false);
                    if (next.Name == PosStreamEvents.DeviceRevoked)
                    {
                        break;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // The till hung up or the server is stopping.
            }
            finally
            {
                streams.TryRemove(channel, out _);
            }
        });

        // Catalog images: plain PNGs, no token needed.
        app.MapGet("/images/{kind}/{file}", (string kind, string file) =>
        {
            var id = file.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ? file[..^4] : file;
            string? color;
            lock (state) color = state.ImageColor(kind, id);
            return color is null ? Results.NotFound() : Results.File(SolidPng(color, id), "image/png");
        });

        // What the venue's other channels do, so the till's jobs can be tried.
        var stub = app.MapGroup("/stub");
        stub.MapPost("orders", async (HttpContext c) =>
        {
            PosState.StubOrderRequest? request;
            try { request = await c.Request.ReadFromJsonAsync<PosState.StubOrderRequest>(c.RequestAborted).ConfigureAwait(false); }
            catch (JsonException ex) { return Fail(PosState.Validation("Cuerpo ilegible: " + ex.Message)); }
            return request is null ? Fail(PosState.Validation("Falta el pedido.")) : Locked(() => state.PlaceOnlineOrder(request));
        });
        stub.MapPost("products/{productId}/price", async (HttpContext c, string productId) =>
        {
            var body = await c.Request.ReadFromJsonAsync<JsonElement>(c.RequestAborted).ConfigureAwait(false);
            return body.ValueKind == JsonValueKind.Object && body.TryGetProperty("priceCents", out var price) && price.TryGetInt64(out var cents)
                ? Locked(() => state.ChangePrice(productId, cents))
                : Fail(PosState.Validation("Falta priceCents."));
        });
        stub.MapPost("devices/revoke", (string? deviceId) => Locked(() => state.Revoke(deviceId)));
        stub.MapGet("devices", () => Locked(() => state.Devices.Select(d => d.Id + (d.Revoked ? " (revocado)" : "")).ToList()));
    }

    private static IResult Json(object value, int status = 200) => Results.Content(
        JsonSerializer.Serialize(value, PosJson.Options.GetTypeInfo(value.GetType())), "application/json; charset=utf-8", Encoding.UTF8, status);

    private static IResult Fail(ApiError error) => Json(new PosErrorBody
    {
        Error = new ItemError { Code = error.Code, Message = error.Message, Details = PosState.ToElement(error.Details) },
    }, error.Status);

    /// <summary>A 64×64 PNG of one colour: "#RRGGBB", or one taken from the id when there is none.</summary>
    private static byte[] SolidPng(string color, string id)
    {
        var rgb = color is ['#', _, _, _, _, _, _] ? Convert.FromHexString(color[1..]) : System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(id))[..3];
        const int size = 64;
        var raw = new byte[size * (1 + size * 3)];
        for (var i = 0; i < raw.Length; i++)
        {
            var x = i % (1 + size * 3);
            raw[i] = x == 0 ? (byte)0 : rgb[(x - 1) % 3];
        }
        using var pixels = new MemoryStream();
        using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, leaveOpen: true))
        {
            zlib.Write(raw);
        }
        using var png = new MemoryStream();
        png.Write([137, 80, 78, 71, 13, 10, 26, 10]);
        Chunk(png, "IHDR", [0, 0, 0, size, 0, 0, 0, size, 8, 2, 0, 0, 0]);
        Chunk(png, "IDAT", pixels.ToArray());
        Chunk(png, "IEND", []);
        return png.ToArray();

        static void Chunk(Stream png, string type, byte[] data)
        {
            var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            var crc = 0xFFFFFFFFu;
            foreach (var b in body)
            {
                crc ^= b;
                for (var k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
                }
            }
            png.Write(BigEndian((uint)data.Length));
            png.Write(body);
            png.Write(BigEndian(~crc));
        }

        static byte[] BigEndian(uint value) => [(byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value];
    }
}
