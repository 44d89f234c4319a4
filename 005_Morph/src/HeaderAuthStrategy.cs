/*
 * Sends an HTTP request for any command and adds a Bearer authorization header when the delegate's
 * value for the query arguments is not blank. The strategy always reports itself applicable. A
 * body is attached only when content is not null, and the context's custom headers are added to
 * the request.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.Integrators;

/// <summary>
/// Adds a Bearer authorization header (IAuthBuilder.UseBearerTokenProvider) from the query args when
/// the value is not blank, plus any custom headers.
/// </summary>
internal sealed class HeaderAuthStrategy : AuthStrategy
{
    private readonly Func<QueryArgs, string> basicAuthInfo;

    public HeaderAuthStrategy(Func<QueryArgs, string> basicAuthInfo)
    {
        this.basicAuthInfo = basicAuthInfo;
    }

    public override Task<bool> IsApplicable(HttpClient http, IntegratorContext context, HttpMethod method, IntegratorCommandObject content, CancellationToken cancellationToken)
    {
        return Task.FromResult(true);
    }

    public override async Task<HttpResponseMessage> Send(HttpClient http, IntegratorContext context, HttpMethod method, IntegratorCommandObject content, CancellationToken cancellationToken)
    {
        var httpContent = new HttpRequestMessage(method, context.BuildUri(content));

        var basicAuth = basicAuthInfo(context.QueryArgs);
        // A null, empty or whitespace-only value leaves the Authorization header unset instead of
        // sending an empty token.
        if (!string.IsNullOrWhiteSpace(basicAuth))
        {
            httpContent.Headers.Authorization = new AuthenticationHeaderValue("Bearer", basicAuth);
        }

        if (content != null)
        {
            httpContent.Content = content.CreateCommandContent();
        }

        foreach (var (headerName, values) in context.RenderCustomHeaders())
        {
            httpContent.Headers.Add(headerName, values);
        }

        // ResponseHeadersRead lets the call complete once the headers arrive, so the caller reads
        // the body afterwards.
        return await http.SendAsync(httpContent, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
    }
}
