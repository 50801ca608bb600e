/*
 * Stamps each outgoing request with the client version header; when the policy marks this client
 * outdated and blocks the request's method and URI, it returns a local 426 JSON error without
 * sending, and otherwise passes the request down the handler chain.
 */
using System.Net;
using System.Text;
using ElbeVio.Pos.Core.Contract;

namespace ElbeVio.Pos.Sync.Http;

internal sealed class ClientVersionHandler : DelegatingHandler
{
    private readonly ClientVersionPolicy _policy;

    public ClientVersionHandler(ClientVersionPolicy policy) => _policy = policy;

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        // Removing first leaves a single version value even if the header was already set.
        request.Headers.Remove("X-Pos-Client-Version");
        request.Headers.TryAddWithoutValidation("X-Pos-Client-Version", _policy.Current);
        if (_policy.IsOutdated && ClientVersionPolicy.IsBlockedWhenOutdated(request.Method, request.RequestUri))
        {
            var body = PosJson.Serialize(new PosErrorBody
            {
                Error = new ItemError { Code = "CLIENT_OUTDATED", Message = _policy.OutdatedMessage },
            });
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.UpgradeRequired)
            {
                RequestMessage = request,
                Content = new StringContent(body, Encoding.UTF8, "application/json"),
            });
        }

        return base.SendAsync(request, cancellationToken);
    }
}
