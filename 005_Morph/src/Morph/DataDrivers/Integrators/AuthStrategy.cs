namespace Morph.DataDrivers.Integrators;


using System.Text.Json;

/// <summary>
/// Base class for an authentication strategy in integrator queries. 
/// </summary>
public abstract class AuthStrategy
{
    /// <summary>
    /// Makes an evaluation whether this strategy can be applied
    /// or not.
    /// </summary>
    public abstract Task<bool> IsApplicable(HttpClient httpClient, IntegratorContext context, HttpMethod method, IntegratorCommandObject? integratorCommandObject, CancellationToken token);


    /// <summary>
    /// Sends an HTTP request with the specified parameters.
    /// </summary>
    /// <param name="client">The HTTP client used to send the request.</param>
    /// <param name="context">The context containing necessary session and configuration details.</param>
    /// <param name="method">The HTTP method used for the request.</param>
    /// <param name="command">The command object containing request details.</param>
    /// <param name="token">A cancellation token to support cancelling the request.</param>
    /// <returns>A task representing the asynchronous operation, with an <see cref="HttpResponseMessage"/> result.</returns>
    public abstract Task<HttpResponseMessage> Send(HttpClient client, IntegratorContext context, HttpMethod method, IntegratorCommandObject command, CancellationToken token);

    /// <summary>
    /// Prepares a message to be sent including all headers and the content.
    /// </summary>
    protected HttpRequestMessage CreateRequestMessage(IntegratorContext context, HttpMethod method, IntegratorCommandObject? command)
    {
        HttpRequestMessage msg = new(method, context.BuildUri(command));
        // Without a command the message carries no body, though the address is still built with a
        // null command.
        if (command is not null)
        {
            msg.Content = command.CreateCommandContent();
        }
        foreach (var (key, value) in context.RenderCustomHeaders())
        {
            // Headers.Add validates, so a malformed name or value throws, and content headers such
            // as Content-Type are rejected here because they belong on Content. A repeated key
            // adds another value rather than replacing the first.
            msg.Headers.Add(key, value);
        }
        // The caller owns the returned message and its content and should dispose them after
        // sending.
        return msg;
    }
}
