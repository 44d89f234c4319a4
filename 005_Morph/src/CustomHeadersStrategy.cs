/*
 * Sends integrator requests with the context's custom headers added. It reports itself applicable
 * to every request, builds the URI from the context and command token, and attaches the token's
 * content only when a token exists.
 */
using Morph.DataDrivers.Integrators;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

/// <summary>Authentication strategy that performs no authentication.</summary>
internal sealed class CustomHeadersStrategy : AuthStrategy
{
    public CustomHeadersStrategy()
    {
    }

    public override Task<bool> IsApplicable(HttpClient client, IntegratorContext context, HttpMethod method, IntegratorCommandObject token, CancellationToken cancellationToken) =>
        Task.FromResult(true);

    public override async Task<HttpResponseMessage> Send(HttpClient client, IntegratorContext context, HttpMethod method, IntegratorCommandObject token, CancellationToken cancellationToken)
    {
        HttpRequestMessage request = new(method, context.BuildUri(token));
        if (token != null)
            request.Content = token.CreateCommandContent();
        foreach ((string headerName, IEnumerable<string> headerValues) in context.RenderCustomHeaders())
            request.Headers.Add(headerName, headerValues);
        // ResponseHeadersRead completes once the headers arrive, so the caller reads the body
        // later from the response stream.
        return await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
    }
}
