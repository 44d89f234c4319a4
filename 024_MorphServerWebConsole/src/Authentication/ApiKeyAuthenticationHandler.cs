/*
 * Supplies an API key authentication scheme whose handler never signs anyone in, because
 * HandleAuthenticateAsync always returns NoResult. Its real job is to shape the failure responses.
 * When a request is challenged or forbidden, the result from ErrorResponseBuilder is serialized to
 * JSON with Newtonsoft and written as the response body, using the result's status code.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Morph.Server.BusinessLogic.Services.Auth;
using Morph.Server.WebConsole.Helper;
using Newtonsoft.Json;
using System.Text;
using System.Text.Encodings.Web;

namespace Morph.Server.WebConsole.Authentication;

public class ApiKeyAuthenticationOptions : AuthenticationSchemeOptions
{
    // Options for configuring the API key authentication scheme
}

public class ApiKeyAuthenticationHandler : AuthenticationHandler<ApiKeyAuthenticationOptions>
{
    private IAuthService _authService;

    public ApiKeyAuthenticationHandler(
        IAuthService authService,
        IOptionsMonitor<ApiKeyAuthenticationOptions> options,
        ILoggerFactory logger, UrlEncoder encoder) : base(options, logger, encoder)
    {
        _authService = authService;
    }

    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        // NoResult is neither success nor failure, so a request this scheme is asked to
        // authenticate stays anonymous unless another scheme supplies a user.
        return Task.FromResult(AuthenticateResult.NoResult());
    }

    protected override async Task HandleChallengeAsync(AuthenticationProperties properties)
    {
        var result = ErrorResponseBuilder.Unauthorized("Unauthorized");
        var json = JsonConvert.SerializeObject(result.Value);
        var jsonBytes = Encoding.UTF8.GetBytes(json);
        // The status code comes from the builder result, so the code and the JSON body always
        // describe the same error. ContentLength is the UTF-8 byte count, which can be larger than
        // the character count.
        Response.StatusCode = result.StatusCode!.Value;
        Response.ContentLength = jsonBytes.Length;
        Response.ContentType = "application/json; charset=utf-8";
        await Response.Body.WriteAsync(jsonBytes);
    }

    protected override async Task HandleForbiddenAsync(AuthenticationProperties properties)
    {
        // This follows the same steps as the challenge, but with a forbidden result and its own
        // message.
        var result = ErrorResponseBuilder.Forbidden("Accessing to this resource is forbidden.");
        var json = JsonConvert.SerializeObject(result.Value);
        var jsonBytes = Encoding.UTF8.GetBytes(json);
        Response.StatusCode = result.StatusCode!.Value;
        Response.ContentLength = jsonBytes.Length;
        Response.ContentType = "application/json; charset=utf-8";
        await Response.Body.WriteAsync(jsonBytes);
    }
}
