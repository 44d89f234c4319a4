/*
 * Sends an HTTP request whose JSON command payload is first passed, with a value computed from the
 * query arguments, to an update delegate. The strategy applies only when content is present. Send
 * builds the URI from the context, runs both constructor delegates, attaches the command body and
 * the custom headers, and then sends.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using Morph.DataDrivers.Integrators;

internal sealed class ContentAuthStrategy<T> : AuthStrategy
{
    private readonly Func<QueryArgs, T> getClientAssertion;
    private readonly Action<T, JToken> updateStringReplacementData;

    public ContentAuthStrategy(Func<QueryArgs, T> clientAssertion, Action<T, JToken> updateData)
    {
        getClientAssertion = clientAssertion;
        updateStringReplacementData = updateData;
    }

    public override Task<bool> IsApplicable(HttpClient http, IntegratorContext context, HttpMethod method, IntegratorCommandObject content, CancellationToken cancellationToken)
    {
        return Task.FromResult(content != null);
    }

    public override async Task<HttpResponseMessage> Send(HttpClient http, IntegratorContext context, HttpMethod method, IntegratorCommandObject content, CancellationToken cancellationToken)
    {
        var httpContent = new HttpRequestMessage(method, context.BuildUri(content));

        var clientAssert = getClientAssertion(context.QueryArgs);

        // The assertion is computed before this check, so the first delegate runs even when the
        // content type is rejected.
        if (content is not JsonCommand wr)
        {
            throw new InvalidOperationException("BearerAuthStrategy requires WebRequestCommandObject as content");
        }

        // This runs before CreateCommandContent, so the body is built only after the payload has
        // been handed to the update delegate.
        updateStringReplacementData(clientAssert, wr.GetPayload());

        httpContent.Content = wr.CreateCommandContent();

        foreach (var (headerName, values) in context.RenderCustomHeaders())
        {
            httpContent.Headers.Add(headerName, values);
        }

        return await http.SendAsync(httpContent, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
    }
}
