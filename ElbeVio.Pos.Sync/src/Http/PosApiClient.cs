/*
 * Wraps every HTTP call the point-of-sale terminal makes to its server, sending JSON under a fixed
 * route prefix and returning typed results. Most calls go through SendJsonAsync, which adds the
 * cached bearer token, sends under a linked per-request timeout, and turns non-2xx statuses into
 * exceptions in EnsureSuccessAsync. It then deserializes the body and records send and receive
 * instants, which each public method passes to SyncState with the server's reported time. The
 * catalog and stock fetches are conditional GETs keyed by ETag, and the event stream hands its
 * open response to the caller. Apart from caller cancellation, every failure surfaces as
 * PosApiException, and SyncState is told online, offline or revoked along the way.
 */
using System.Globalization;
using System.Net.Http.Headers;
using System.Text;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Sync.Internal;
using ElbeVio.Pos.Sync.Services;

namespace ElbeVio.Pos.Sync.Http;

/// <summary>El único puente del terminal con el servidor ElbeVio. Se encarga del Bearer, los
/// timeouts por petición y de traducir toda falla (HTTP, red, respuesta ilegible) a <see
/// cref="PosApiException"/>.</summary>
public sealed class PosApiClient : IPosApiClient, IDisposable
{
    /// <summary>
    /// Every route is resolved below this prefix; with no leading slash it stays relative to the
    /// server base, so "catalog" becomes the base followed by api/pos/v1/catalog.
    /// </summary>
    private const string ApiPrefix = "api/pos/v1/";

    /// <summary>
    /// Shared by all calls and disposed by Dispose; the constructor overwrites its Timeout and
    /// default User-Agent, which affects any other holder of the same instance.
    /// </summary>
    private readonly HttpClient _http;
    private readonly PosSyncOptions _options;
    private readonly IServerEndpointProvider _endpoint;
    /// <summary>
    /// Source of the bearer token; a null token makes every authenticated call fail as
    /// DEVICE_NOT_PAIRED.
    /// </summary>
    private readonly DeviceTokenCache _tokens;
    /// <summary>
    /// Receives online, offline and revocation reports plus server-time observations from every
    /// call path.
    /// </summary>
    private readonly SyncState _state;
    /// <summary>
    /// Supplies the send and receive instants around each JSON call and the current time for
    /// turning a dated Retry-After into a delay.
    /// </summary>
    private readonly TimeProvider _clock;

    /// <summary>
    /// Takes the server base URL from the options themselves, through
    /// OptionsServerEndpointProvider.
    /// </summary>
    public PosApiClient(HttpClient http, PosSyncOptions options, DeviceTokenCache tokens, SyncState state, TimeProvider clock)
        : this(http, options, new OptionsServerEndpointProvider(options), tokens, state, clock)
    {
    }

    public PosApiClient(HttpClient http, PosSyncOptions options, IServerEndpointProvider endpoint,
        DeviceTokenCache tokens, SyncState state, TimeProvider clock)
    {
        ArgumentNullException.ThrowIfNull(http);
        ArgumentNullException.ThrowIfNull(options);
        ArgumentNullException.ThrowIfNull(endpoint);
        _http = http;
        _options = options;
        _endpoint = endpoint;
        _tokens = tokens;
        _state = state;
        _clock = clock;
        _http.Timeout = Timeout.InfiniteTimeSpan; // cada petición va con su CancellationToken propio
        _http.DefaultRequestHeaders.UserAgent.Clear();
        // Clearing first keeps repeated construction over the same HttpClient from stacking
        // User-Agent products; the header carries the app version and a short OS label in
        // parentheses.
        _http.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("ElbeVio-POS", AppInfo.Version(options)));
        _http.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue($"({AppInfo.OsShort()})"));
    }

    public async Task<PairResponse> PairAsync(PairRequest request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        var body = PosJson.Serialize(request);
        // Pairing is the one call sent without the bearer token.
        var (response, meta) = await SendJsonAsync<PairResponse>(HttpMethod.Post, "devices/pair", body,
            authenticated: false, timeoutOverride: null, ct).ConfigureAwait(false);
        // The pairing reply's ServerTime goes to SyncState with the round-trip instants, the same
        // as for the other JSON calls.
        _state.ObserveServerTime(response.ServerTime, meta.SentAt, meta.ReceivedAt);
        return response;
    }

    public async Task<CatalogFetchResult> GetCatalogAsync(string? etag, CancellationToken ct = default)
    {
        // The linked source uses the configured RequestTimeout and is disposed when the method
        // ends.
        using var timeout = LinkedTimeout(null, ct);
        using var request = new HttpRequestMessage(HttpMethod.Get, Endpoint("catalog"));
        await AuthorizeAsync(request, ct).ConfigureAwait(false);
        // With a stored ETag the server may answer 304; a null or empty ETag forces a full
        // download.
        if (!string.IsNullOrEmpty(etag))
        {
            request.Headers.TryAddWithoutValidation("If-None-Match", etag);
        }

        using var response = await SendAsync(request, HttpCompletionOption.ResponseContentRead, timeout, ct).ConfigureAwait(false);
        // 304 is checked before EnsureSuccessAsync because it is not a 2xx status and would
        // otherwise become an HTTP_304 error.
        if (response.StatusCode == System.Net.HttpStatusCode.NotModified)
        {
            _state.ReportOnline();
            // NotModified is true and the body null; the response's ETag wins, falling back to the
            // one sent if the server omitted it.
            return new CatalogFetchResult(true, ReadETag(response) ?? etag, null);
        }

        await EnsureSuccessAsync(response, timeout, ct).ConfigureAwait(false);
        var body = await ReadStringAsync(response, timeout, ct).ConfigureAwait(false);
        // A 200 without an ETag is rejected as a retryable BAD_RESPONSE.
        var newEtag = ReadETag(response)
            ?? throw new PosApiException("BAD_RESPONSE", "El catalogo llego sin ETag", (int)response.StatusCode, true);
        try
        {
            PosJson.Deserialize<CatalogResponse>(body); // valida que el manifiesto sea legible antes de persistirlo
        }
        catch (System.Text.Json.JsonException ex)
        {
            throw new PosApiException("BAD_RESPONSE", "Catalogo ilegible: " + ex.Message, (int)response.StatusCode, true, ex);
        }

        _state.ReportOnline();
        // Returns the raw text unchanged with the new ETag; the parsed object is discarded.
        return new CatalogFetchResult(false, newEtag, body);
    }

    public async Task<SalesBatchResponse> PostSalesAsync(IReadOnlyList<string> salePayloads,
        TimeSpan? timeout = null, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(salePayloads);
        // Payloads are JSON fragments inserted verbatim by WrapArray, so two sales produce
        // {"sales":[saleA,saleB]}; malformed fragments are not detected here.
        var body = WrapArray("sales", salePayloads);
        // The optional timeout replaces RequestTimeout for this batch only.
        var (response, meta) = await SendJsonAsync<SalesBatchResponse>(HttpMethod.Post, "sales/batch", body,
            authenticated: true, timeoutOverride: timeout, ct).ConfigureAwait(false);
        _state.ObserveServerTime(response.ServerTime, meta.SentAt, meta.ReceivedAt);
        return response;
    }

    public async Task<CashBatchResponse> PostCashAsync(IReadOnlyList<string> eventPayloads, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(eventPayloads);
        // Same envelope as sales under the property name events, always with the default timeout.
        var body = WrapArray("events", eventPayloads);
        var (response, meta) = await SendJsonAsync<CashBatchResponse>(HttpMethod.Post, "cash/batch", body,
            authenticated: true, timeoutOverride: null, ct).ConfigureAwait(false);
        _state.ObserveServerTime(response.ServerTime, meta.SentAt, meta.ReceivedAt);
        return response;
    }

    public async Task<HeartbeatResponse> HeartbeatAsync(HeartbeatRequest request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        var (response, meta) = await SendJsonAsync<HeartbeatResponse>(HttpMethod.Post, "heartbeat",
            PosJson.Serialize(request), authenticated: true, timeoutOverride: null, ct).ConfigureAwait(false);
        // A revoked device's reply leaves serverTime out; it then tells nothing of the clock.
        if (response.ServerTime != default) _state.ObserveServerTime(response.ServerTime, meta.SentAt, meta.ReceivedAt);
        return response;
    }

    public async Task<OpenOrdersResponse> GetOpenOrdersAsync(CancellationToken ct = default)
    {
        var (response, meta) = await SendJsonAsync<OpenOrdersResponse>(HttpMethod.Get, "orders/open",
            body: null, authenticated: true, timeoutOverride: null, ct).ConfigureAwait(false);
        _state.ObserveServerTime(response.ServerTime, meta.SentAt, meta.ReceivedAt);
        return response;
    }

    public async Task<SaleResult?> GetSaleAsync(string saleId, string? invoiceNumber = null, string? hash = null, TimeSpan? timeout = null, CancellationToken ct = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(saleId);
        // The id is percent-escaped so slashes or query characters in it cannot change the route.
        var path = "sales/" + Uri.EscapeDataString(saleId);
        // The query string is added only when both invoiceNumber and hash are non-empty; supplying
        // just one sends a bare lookup.
        if (!string.IsNullOrEmpty(invoiceNumber) && !string.IsNullOrEmpty(hash))
        {
            path += "?invoiceNumber=" + Uri.EscapeDataString(invoiceNumber) + "&hash=" + Uri.EscapeDataString(hash);
        }
        // Only a 404 whose body code is NOT_FOUND maps to null; a 404 with another code, and every
        // other error, propagates as PosApiException.
        try
        {
            var (response, meta) = await SendJsonAsync<SaleLookupResponse>(HttpMethod.Get, path,
                null, authenticated: true, timeoutOverride: timeout, ct).ConfigureAwait(false);
            _state.ObserveServerTime(response.ServerTime, meta.SentAt, meta.ReceivedAt);
            return response.Result;
        }
        catch (PosApiException ex) when (ex.Status == 404 && ex.Code == "NOT_FOUND")
        {
            return null; // venta inexistente o firma incorrecta: la consulta es "no verificada"
        }
    }

    // ---- Cuentas abiertas de Caja ----

    public Task<OpenAccountResponse> OpenAccountAsync(OpenAccountRequest request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        // SendTimedAsync always authenticates, uses the default timeout and forwards the
        // response's ServerTime; every account, order, customer and low-stock call below goes
        // through it.
        return SendTimedAsync<OpenAccountResponse>(HttpMethod.Post, "accounts",
            PosJson.Serialize(request), r => r.ServerTime, ct);
    }

    /// <summary>
    /// A null or empty orderId throws from AccountPath before any request is built.
    /// </summary>
    public Task<AccountResponse> GetAccountAsync(string orderId, CancellationToken ct = default) =>
        SendTimedAsync<AccountResponse>(HttpMethod.Get, AccountPath(orderId), null, r => r.ServerTime, ct);

    /// <summary>
    /// Updates use PATCH on the account resource itself, so id A1 yields accounts/A1.
    /// </summary>
    public Task<AccountResponse> UpdateAccountAsync(string orderId, UpdateAccountRequest request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        return SendTimedAsync<AccountResponse>(HttpMethod.Patch, AccountPath(orderId),
            PosJson.Serialize(request), r => r.ServerTime, ct);
    }

    public Task<AddRoundResponse> AddRoundAsync(string orderId, AddRoundRequest request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        return SendTimedAsync<AddRoundResponse>(HttpMethod.Post, AccountPath(orderId, "rounds"),
            PosJson.Serialize(request), r => r.ServerTime, ct);
    }

    public Task<RemoveLineResponse> RemoveLineAsync(string orderId, string itemId, RemoveLineRequest request, CancellationToken ct = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(itemId);
        ArgumentNullException.ThrowIfNull(request);
        // itemId is escaped separately and placed between lines/ and /remove, giving
        // accounts/{order}/lines/{item}/remove.
        return SendTimedAsync<RemoveLineResponse>(HttpMethod.Post, AccountPath(orderId, "lines/" + Uri.EscapeDataString(itemId) + "/remove"),
            PosJson.Serialize(request), r => r.ServerTime, ct);
    }

    /// <summary>«Enviar a cocina» de una cuenta abierta.</summary>
    public Task<FireCourseResponse> FireCourseAsync(string orderId, FireCourseRequest request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        return SendTimedAsync<FireCourseResponse>(HttpMethod.Post, AccountPath(orderId, "fire"),
            PosJson.Serialize(request), r => r.ServerTime, ct);
    }

    public Task<MoveAccountResponse> MoveAccountAsync(string orderId, MoveAccountRequest request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        return SendTimedAsync<MoveAccountResponse>(HttpMethod.Post, AccountPath(orderId, "move"),
            PosJson.Serialize(request), r => r.ServerTime, ct);
    }

    /// <summary>Pide la pre-cuenta de una cuenta abierta.</summary>
    public Task<PreBillResponse> PreBillAsync(string orderId, PreBillRequest request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        return SendTimedAsync<PreBillResponse>(HttpMethod.Post, AccountPath(orderId, "bill"),
            PosJson.Serialize(request), r => r.ServerTime, ct);
    }

    public Task<UpdateOrderStatusResponse> UpdateOrderStatusAsync(
        string orderId, UpdateOrderStatusRequest request, CancellationToken ct = default)
    {
        // The route is built inline rather than through OrderPath, with the same validation and
        // escaping.
        ArgumentException.ThrowIfNullOrEmpty(orderId);
        ArgumentNullException.ThrowIfNull(request);
        return SendTimedAsync<UpdateOrderStatusResponse>(HttpMethod.Post,
            "orders/" + Uri.EscapeDataString(orderId) + "/status",
            PosJson.Serialize(request), r => r.ServerTime, ct);
    }

    public Task<CancelOrderResponse> CancelOrderAsync(string orderId, CancelOrderRequest request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        // OrderPath validates and escapes orderId; the tail is appended as given.
        return SendTimedAsync<CancelOrderResponse>(HttpMethod.Post, OrderPath(orderId, "cancel"),
            PosJson.Serialize(request), r => r.ServerTime, ct);
    }

    public Task<CancelOrderLineResponse> CancelOrderLineAsync(
        string orderId, string itemId, CancelOrderLineRequest request, CancellationToken ct = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(itemId);
        ArgumentNullException.ThrowIfNull(request);
        // Only itemId is escaped here, because OrderPath escapes orderId.
        return SendTimedAsync<CancelOrderLineResponse>(HttpMethod.Post,
            OrderPath(orderId, "lines/" + Uri.EscapeDataString(itemId) + "/cancel"),
            PosJson.Serialize(request), r => r.ServerTime, ct);
    }

    public Task<InvoiceOrderResponse> InvoiceOrderAsync(
        string orderId, InvoiceOrderRequest request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        return SendTimedAsync<InvoiceOrderResponse>(HttpMethod.Post, OrderPath(orderId, "invoice"),
            PosJson.Serialize(request), r => r.ServerTime, ct);
    }

    public Task<OrderTicketResponse> GetOrderTicketAsync(string orderId, CancellationToken ct = default)
        => SendTimedAsync<OrderTicketResponse>(HttpMethod.Get, OrderPath(orderId, "ticket"),
            null, r => r.ServerTime, ct);

    public Task<OrderHistoryResponse> GetOrderHistoryAsync(DateOnly? date, CancellationToken ct = default)
    {
        // Without a date no query string is sent; with one, the invariant format yields a
        // four-digit year, month and day joined by hyphens, regardless of the terminal's culture.
        var path = date is { } day ? "orders/history?date=" + day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : "orders/history";
        return SendTimedAsync<OrderHistoryResponse>(HttpMethod.Get, path, null, r => r.ServerTime, ct);
    }

    public Task<CreateCustomerResponse> CreateCustomerAsync(CreateCustomerRequest request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        return SendTimedAsync<CreateCustomerResponse>(HttpMethod.Post, "customers",
            PosJson.Serialize(request), r => r.ServerTime, ct);
    }

    public Task<UpdateCustomerResponse> UpdateCustomerAsync(string customerId, UpdateCustomerRequest request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        return SendTimedAsync<UpdateCustomerResponse>(HttpMethod.Patch, "customers/" + Uri.EscapeDataString(customerId),
            PosJson.Serialize(request), r => r.ServerTime, ct);
    }

    public Task<CustomerSearchResponse> SearchCustomersAsync(string query, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(query);
        // The query is trimmed before escaping, so surrounding spaces are dropped; an empty or
        // all-space query becomes customers?q= with nothing after it.
        return SendTimedAsync<CustomerSearchResponse>(HttpMethod.Get,
            "customers?q=" + Uri.EscapeDataString(query.Trim()), null, r => r.ServerTime, ct);
    }

    public Task<LowStockResponse> GetLowStockAsync(CancellationToken ct = default)
        => SendTimedAsync<LowStockResponse>(HttpMethod.Get, "low-stock", null, r => r.ServerTime, ct);

    public async Task<StockFetchResult> GetProductStockAsync(string? etag, CancellationToken ct = default)
    {
        using var timeout = LinkedTimeout(null, ct);
        using var request = new HttpRequestMessage(HttpMethod.Get, Endpoint("stock"));
        await AuthorizeAsync(request, ct).ConfigureAwait(false);
        // Unlike the catalog fetch, this GET asks explicitly for JSON.
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        if (!string.IsNullOrEmpty(etag))
        {
            request.Headers.TryAddWithoutValidation("If-None-Match", etag);
        }

        using var response = await SendAsync(request, HttpCompletionOption.ResponseContentRead, timeout, ct).ConfigureAwait(false);
        // A 304 returns neither a body nor parsed stock, only the ETag, taken from the response or
        // else the one sent.
        if (response.StatusCode == System.Net.HttpStatusCode.NotModified)
        {
            _state.ReportOnline();
            return new StockFetchResult(true, ReadETag(response) ?? etag, null, null);
        }

        await EnsureSuccessAsync(response, timeout, ct).ConfigureAwait(false);
        var body = await ReadStringAsync(response, timeout, ct).ConfigureAwait(false);
        ProductStockResponse stock;
        try
        {
            // The body is parsed here and returned both as raw text and as the parsed object.
            stock = PosJson.Deserialize<ProductStockResponse>(body);
        }
        catch (System.Text.Json.JsonException ex)
        {
            throw new PosApiException("BAD_RESPONSE", "Stock ilegible: " + ex.Message, (int)response.StatusCode, true, ex);
        }

        _state.ReportOnline();
        // The ETag may be null here, since a 200 without one is accepted.
        return new StockFetchResult(false, ReadETag(response), body, stock);
    }

    private static string OrderPath(string orderId, string tail)
    {
        // Both segments are joined with slashes; id "7/B" with tail cancel gives
        // orders/7%2FB/cancel.
        ArgumentException.ThrowIfNullOrEmpty(orderId);
        return "orders/" + Uri.EscapeDataString(orderId) + "/" + tail;
    }

    private static string AccountPath(string orderId, string? tail = null)
    {
        ArgumentException.ThrowIfNullOrEmpty(orderId);
        var path = "accounts/" + Uri.EscapeDataString(orderId);
        // A null tail returns the bare account path, which GetAccountAsync and UpdateAccountAsync
        // use.
        return tail is null ? path : path + "/" + tail;
    }

    private async Task<T> SendTimedAsync<T>(HttpMethod method, string path, string? body,
        Func<T, DateTimeOffset> serverTime, CancellationToken ct)
    {
        var (response, meta) = await SendJsonAsync<T>(method, path, body, true, null, ct).ConfigureAwait(false);
        // The selector reads ServerTime from the concrete response type, which the generic JSON
        // path cannot reach on its own.
        _state.ObserveServerTime(serverTime(response), meta.SentAt, meta.ReceivedAt);
        return response;
    }

    public async Task<HttpResponseMessage> OpenStreamAsync(CancellationToken ct = default)
    {
        using var timeout = LinkedTimeout(null, ct);
        using var request = new HttpRequestMessage(HttpMethod.Get, Endpoint("stream"));
        await AuthorizeAsync(request, ct).ConfigureAwait(false);
        // Requests a server-sent event stream and asks intermediaries not to serve a cached copy.
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("text/event-stream"));
        request.Headers.CacheControl = new CacheControlHeaderValue { NoCache = true };
        // ResponseHeadersRead returns as soon as headers arrive and leaves the event body unread;
        // the caller owns the returned response and must dispose it.
        var response = await SendAsync(request, HttpCompletionOption.ResponseHeadersRead, timeout, ct).ConfigureAwait(false);
        try
        {
            await EnsureSuccessAsync(response, timeout, ct).ConfigureAwait(false);
            _state.ReportOnline();
            return response;
        }
        catch
        {
            // On an error status the response is disposed here before rethrowing, because the
            // caller never receives it.
            response.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Disposes the HttpClient passed to the constructor, so this client owns it from construction
    /// on.
    /// </summary>
    public void Dispose() => _http.Dispose();

    // ---------------------------------------------------------------- internals

    private readonly record struct RoundTrip(DateTimeOffset SentAt, DateTimeOffset ReceivedAt);

    /// <summary>Todas las peticiones JSON: envía, valida el estado, deserializa la respuesta y anota
    /// el momento de envío y de recibo para medir el desfase de reloj.</summary>
    private async Task<(T Value, RoundTrip Meta)> SendJsonAsync<T>(HttpMethod method, string path, string? body,
        bool authenticated, TimeSpan? timeoutOverride, CancellationToken ct)
    {
        // One source bounds the send, any error-body read and the body read together, so a single
        // deadline covers the whole exchange.
        using var timeout = LinkedTimeout(timeoutOverride, ct);
        using var request = new HttpRequestMessage(method, Endpoint(path));
        if (authenticated)
        {
            await AuthorizeAsync(request, ct).ConfigureAwait(false);
        }
        if (body is not null)
        {
            // Content is set only when there is a body, so bodiless GETs carry no Content-Type.
            request.Content = new StringContent(body, Encoding.UTF8, "application/json");
        }
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        // sentAt is taken just before sending, and receivedAt only after the whole body is read,
        // so the window includes download time but not deserialization.
        var sentAt = _clock.GetUtcNow();
        using var response = await SendAsync(request, HttpCompletionOption.ResponseContentRead, timeout, ct).ConfigureAwait(false);
        // Error statuses throw here, so the deserialization below only ever sees 2xx bodies.
        await EnsureSuccessAsync(response, timeout, ct).ConfigureAwait(false);
        var responseBody = await ReadStringAsync(response, timeout, ct).ConfigureAwait(false);
        var receivedAt = _clock.GetUtcNow();
        T value;
        try
        {
            value = PosJson.Deserialize<T>(responseBody);
        }
        catch (System.Text.Json.JsonException ex)
        {
            // El servidor respondió en un dialecto que el terminal no conoce → misma categoría que un
            // fallo de red: reintentable.
            throw new PosApiException("BAD_RESPONSE", $"Respuesta ilegible de {path}: {ex.Message}", (int)response.StatusCode, true, ex);
        }

        // Online is reported only after the body parsed; a parse failure throws first and makes no
        // report.
        _state.ReportOnline();
        return (value, new RoundTrip(sentAt, receivedAt));
    }

    private async Task AuthorizeAsync(HttpRequestMessage request, CancellationToken ct)
    {
        // The token lookup runs under the caller's token only, outside the per-request timeout; a
        // null token throws a non-retryable DEVICE_NOT_PAIRED with no status, before anything is
        // sent.
        var token = await _tokens.GetAsync(ct).ConfigureAwait(false)
            ?? throw new PosApiException("DEVICE_NOT_PAIRED", "Este equipo no está emparejado con ningún terminal.", null, false);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
    }

    private Uri Endpoint(string path)
    {
        // ServerBaseUrl is read on every call, so a provider change applies to the next request.
        // The trailing slash matters because, against a base path ending in a segment such as pos
        // without a slash, relative resolution would replace that segment instead of appending
        // below it.
        var baseUrl = _endpoint.ServerBaseUrl.ToString();
        var root = baseUrl.EndsWith('/') ? baseUrl : baseUrl + "/";
        return new Uri(new Uri(root), ApiPrefix + path);
    }

    /// <summary>Cancelación compuesta: la del invocador o la del tiempo máximo por petición.</summary>
    private CancellationTokenSource LinkedTimeout(TimeSpan? timeout, CancellationToken ct)
    {
        // Cancels when either the caller cancels or the delay expires; a null override falls back
        // to RequestTimeout.
        var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        cts.CancelAfter(timeout ?? _options.RequestTimeout);
        return cts;
    }

    private async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, HttpCompletionOption completion,
        CancellationTokenSource timeout, CancellationToken callerToken)
    {
        try
        {
            // A cancellation while the caller's token is still live can only come from the
            // timeout, so it becomes a retryable TIMEOUT; a caller cancellation is not caught and
            // propagates as OperationCanceledException without touching SyncState.
            return await _http.SendAsync(request, completion, timeout.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException ex) when (!callerToken.IsCancellationRequested)
        {
            _state.ReportOffline();
            throw new PosApiException("TIMEOUT", $"El servidor no responde ({request.RequestUri}).", null, true, ex);
        }
        catch (HttpRequestException ex)
        {
            _state.ReportOffline();
            // Connection-level failures become a retryable NETWORK_ERROR, carrying whatever
            // StatusCode the exception holds.
            throw new PosApiException("NETWORK_ERROR", $"Sin conexión con el servidor: {ex.Message}", (int?)ex.StatusCode, true, ex);
        }
    }

    private async Task<string> ReadStringAsync(HttpResponseMessage response, CancellationTokenSource timeout, CancellationToken callerToken)
    {
        try
        {
            // Same split as SendAsync but for the body download; the HTTP status is known by now
            // and is attached to the exception.
            return await response.Content.ReadAsStringAsync(timeout.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException ex) when (!callerToken.IsCancellationRequested)
        {
            _state.ReportOffline();
            throw new PosApiException("TIMEOUT", "El servidor tardó demasiado en responder.", (int)response.StatusCode, true, ex);
        }
        catch (HttpRequestException ex)
        {
            _state.ReportOffline();
            throw new PosApiException("NETWORK_ERROR", $"Conexión cortada: {ex.Message}", (int)response.StatusCode, true, ex);
        }
    }

    private async Task EnsureSuccessAsync(HttpResponseMessage response, CancellationTokenSource timeout, CancellationToken callerToken)
    {
        // A 2xx status returns without touching SyncState; the callers report online themselves
        // after parsing.
        if (response.IsSuccessStatusCode)
        {
            return;
        }
        var status = (int)response.StatusCode;
        string body;
        try
        {
            // An unreadable error body is treated as empty. ReadStringAsync has already reported
            // offline by then, and the status-based report below runs after it. A caller
            // cancellation is not a PosApiException and escapes here.
            body = await ReadStringAsync(response, timeout, callerToken).ConfigureAwait(false);
        }
        catch (PosApiException)
        {
            body = string.Empty;
        }
        ItemError? error = null;
        // A blank or non-JSON body leaves error null, so the code falls back to HTTP_{status},
        // such as HTTP_503, and the message to "Error HTTP 503".
        if (!string.IsNullOrWhiteSpace(body))
        {
            try
            {
                error = PosJson.Deserialize<PosErrorBody>(body).Error;
            }
            catch (System.Text.Json.JsonException)
            {
                error = null;
            }
        }
        var code = error?.Code ?? $"HTTP_{status}";
        var retryable = PosApiException.IsRetryableStatus(status);
        // A Retry-After in seconds is used directly, so 30 gives 30 s. A date is turned into a
        // delay from the clock's current time, which is negative if the date has passed. With no
        // header the delay is null.
        var retryAfter = response.Headers.RetryAfter is { } ra
            ? ra.Delta ?? (ra.Date is { } date ? date - _clock.GetUtcNow() : null)
            : null;
        // Retryable statuses other than 429 mean the server is unreachable. A 429 or a
        // non-retryable error means the server answered, so a 400 validation error leaves the
        // terminal reported online.
        if (retryable && status != 429)
        {
            _state.ReportOffline();
        }
        else
        {
            _state.ReportOnline();
        }
        // Conflict and StatusRejection are filled only for their codes, and only when the details
        // object carries the marker property; otherwise they stay null.
        var err = new PosApiException(code, error?.Message ?? $"Error HTTP {status}", status, retryable)
        {
            Details = error?.Details,
            RetryAfter = retryAfter,
            Conflict = code == "ORDER_CONFLICT" ? TryDetails<AccountConflictDetails>(error?.Details, "reason") : null,
            StatusRejection = code == "UNPROCESSABLE" ? TryDetails<OrderStatusRejectionDetails>(error?.Details, "boardStage") : null
        };
        // The revocation report starts without being awaited and without cancellation, so the
        // throw below is not delayed and any failure in that task is not observed here.
        if (err.IsDeviceRevoked)
        {
            // El token ya murió en el servidor: bajar la dependencia la MISMA vez que un envío la descubre.
            _ = _state.ReportRevokedAsync(CancellationToken.None);
        }
        throw err;
    }

    private static T? TryDetails<T>(System.Text.Json.JsonElement? details, string marker) where T : class
    {
        // Null details, a non-object value or a missing marker return null without parsing.
        // Details of {"reason":...} pass for marker reason, and then the whole object, not just
        // the marker, is deserialized into T.
        if (details is not { ValueKind: System.Text.Json.JsonValueKind.Object } element
            || !element.TryGetProperty(marker, out _))
        {
            return null;
        }
        try
        {
            return PosJson.Deserialize<T>(element.GetRawText());
        }
        catch (System.Text.Json.JsonException)
        {
            // A shape that does not fit T gives null, so the PosApiException is still thrown, only
            // without these details.
            return null;
        }
    }

    private static string? ReadETag(HttpResponseMessage response)
    {
        if (response.Headers.TryGetValues("ETag", out var values))
        {
            // Only the first ETag value is used, trimmed, and a blank value counts as absent.
            var etag = values.FirstOrDefault();
            return string.IsNullOrWhiteSpace(etag) ? null : etag.Trim();
        }
        return null;
    }

    /// <summary>{"propiedad":[item,item,...]} con los items tal cual llegan, sin re-serializarlos.</summary>
    private static string WrapArray(string property, IReadOnlyList<string> payloads)
    {
        // Capacity is the payload lengths plus 32 for the envelope, so two 100-character payloads
        // reserve 232 characters.
        var builder = new StringBuilder(payloads.Sum(p => p.Length) + 32);
        builder.Append("{\"").Append(property).Append("\":[");
        for (var i = 0; i < payloads.Count; i++)
        {
            // Commas go only between items, so an empty list gives {"sales":[]} or {"events":[]}.
            if (i > 0)
            {
                builder.Append(',');
            }
            builder.Append(payloads[i]);
        }
        return builder.Append("]}").ToString();
    }
}
