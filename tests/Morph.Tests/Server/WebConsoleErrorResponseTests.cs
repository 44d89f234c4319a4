using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Routing;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Middleware;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Morph.Tests.Server;

// The web console answers a failed request with { "error": { code, message, innererror } } and the
// status of its kind of error.
public class WebConsoleErrorResponseTests
{
    private static ActionExecutingContext ActionContext(params IFilterMetadata[] filters)
    {
        var actionContext = new ActionContext(new DefaultHttpContext(), new RouteData(), new ActionDescriptor());
        return new ActionExecutingContext(actionContext, new List<IFilterMetadata>(filters), new Dictionary<string, object>(), controller: null);
    }

    [Fact]
    public void An_invalid_model_is_answered_as_bad_arguments_naming_the_field()
    {
        var context = ActionContext();
        context.ModelState.AddModelError("limit", "Limit should be greater than 0");

        new ModelStateValidationFilter().OnActionExecuting(context);

        var result = Assert.IsType<ObjectResult>(context.Result);
        Assert.Equal(400, result.StatusCode);
        var body = JObject.FromObject(result.Value);
        Assert.Equal("BadArgument", (string)body["error"]["code"]);
        Assert.Equal("Limit should be greater than 0", (string)body["error"]["message"]);
        Assert.Equal("Limit should be greater than 0", (string)body["error"]["innererror"]["fields"]["limit"]);
    }

    [Fact]
    public void An_action_marked_to_ignore_validation_gets_no_error_result()
    {
        var context = ActionContext(new IgnoreValidationAttribute());
        context.ModelState.AddModelError("limit", "Limit should be greater than 0");

        new ModelStateValidationFilter().OnActionExecuting(context);

        Assert.Null(context.Result);
    }

    private sealed class FixedStatus : IGlobalServerStatusService
    {
        public FixedStatus(GlobalServerStatus status) => GlobalServerStatus = status;
        public GlobalServerStatus GlobalServerStatus { get; }
        public bool WasFullyInitialized => true;
        public string Description => "";
        public void BeginShutdown() { }
        public void SetStep(GlobalServerStatus state) { }
        public void SetDescription(string text) { }
        public bool IsReady() => false;
        public bool IsStopping() => GlobalServerStatus == GlobalServerStatus.Stopping;
        public bool IsInitializing() => false;
    }

    [Fact]
    public async Task An_api_request_while_the_server_stops_is_answered_503_service_not_ready()
    {
        var nextCalled = false;
        var middleware = new StopPageApiMiddleware(_ => { nextCalled = true; return Task.CompletedTask; }, null,
            new FixedStatus(GlobalServerStatus.Stopping));
        var context = new DefaultHttpContext();
        context.Request.Path = "/api/v1/spaces/list";
        context.Response.Body = new MemoryStream();

        await middleware.Invoke(context);

        Assert.False(nextCalled);
        Assert.Equal(503, context.Response.StatusCode);
        var body = JObject.Parse(System.Text.Encoding.UTF8.GetString(((MemoryStream)context.Response.Body).ToArray()));
        Assert.Equal("ServiceNotReady", (string)body["error"]["code"]);
        Assert.Equal("Stopping", (string)body["error"]["innererror"]["code"]);
    }
}
