using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.OAuth2;
using Morph.CSContracts.Parameters;
using Xunit;

namespace Morph.Tests.Engine;

// The Qlik Cloud command (QlikCloudCommandAction) as the dispatch runs it, against a tenant on 127.0.0.1 (the
// connector's tenant URL) that answers as the Qlik Cloud REST API does: the items list (apps by name), a reload
// created under /api/v1/reloads and its status.
public class QlikCloudCommandRunnerTests
{
    private static (QlikCloudCommandAction action, Morph.Engine.EvaluationContext context) Place(string baseUrl)
    {
        var action = new QlikCloudCommandAction { CommandType = QlikCloudCommandType.ReloadApp };
        var connector = new QlikCloudDataConnector
        {
            TenantUrl = baseUrl,
            OAuth2Session = new OAuth2SessionToken { AccessToken = "at-1", RefreshToken = "rt-1", AccessTokenExpiration = DateTime.UtcNow.AddHours(1) },
        };
        return (action, ConnectorRunnerTests.Place(action, action, connector));
    }

    // Answers each request from the given function and records what the driver sent.
    private static CancellationTokenSource Serve(HttpListener listener, ConcurrentQueue<(string Method, string Url, string Auth, string Body)> seen, Func<string, string, (int, string)> answer)
    {
        var stop = new CancellationTokenSource();
        _ = Task.Run(async () =>
        {
            while (!stop.IsCancellationRequested)
            {
                var context = await listener.GetContextAsync().WaitAsync(stop.Token);
                var url = WebUtility.UrlDecode(context.Request.RawUrl)!;
                var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
                seen.Enqueue((context.Request.HttpMethod, url, context.Request.Headers["Authorization"], body));
                var (status, reply) = answer(context.Request.HttpMethod, url);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(reply));
                context.Response.Close();
            }
        });
        return stop;
    }

    // Reload app by name (a parameter's value): the app's id is found in the tenant's items list, the reload is
    // created for it (a full reload), its status asked until it has succeeded, and the input passes on.
    [Fact]
    public async Task Reload_app_by_name_looks_the_app_up_creates_the_reload_and_waits_for_its_success()
    {
        var (listener, baseUrl) = ConnectorRunnerTests.Listen();
        using var server = listener;
        var seen = new ConcurrentQueue<(string Method, string Url, string Auth, string Body)>();
        using var stop = Serve(listener, seen, (method, url) =>
            url.StartsWith("/api/v1/items?") ? (200, "{\"data\":[{\"name\":\"Sales\",\"resourceId\":\"app-1\",\"resourceType\":\"app\"},"
                                                   + "{\"name\":\"Stock\",\"resourceId\":\"app-2\",\"resourceType\":\"app\"}],\"links\":{\"self\":{\"href\":\"x\"}}}")
            : method == "POST" && url == "/api/v1/reloads" ? (201, "{\"id\":\"rl-1\",\"appId\":\"app-1\",\"status\":\"QUEUED\"}")
            : url == "/api/v1/reloads/rl-1" ? (200, "{\"id\":\"rl-1\",\"appId\":\"app-1\",\"status\":\"SUCCEEDED\",\"log\":\"done\"}")
            : (404, "{\"errors\":[{\"message\":\"not found\"}]}"));
        var (action, context) = Place(baseUrl);
        action.CommandReloadApp.AppDefinition.Type = QlikCloudAppDefinitionType.Parameter;
        action.CommandReloadApp.AppDefinition.ParameterName = "app";
        var app = new TextParameter("app", "sales");
        context.Model.Parameters.Add(app);
        Morph.Engine.Parameters.EvaluateParameter(app);

        var result = await Task.Run(() => DispatchedRunnerTests.Dispatch(action, context));
        stop.Cancel();

        Assert.Equal("Id", Assert.Single(result.Fields).Name);
        Assert.Equal(new[] { ("GET", "/api/v1/items?resourceType=app"), ("POST", "/api/v1/reloads"), ("GET", "/api/v1/reloads/rl-1") },
            seen.Select(r => (r.Method, r.Url)).ToArray());
        Assert.All(seen, r => Assert.Equal("Bearer at-1", r.Auth));
        var created = Newtonsoft.Json.Linq.JObject.Parse(seen.Single(r => r.Method == "POST").Body);
        Assert.Equal(("app-1", false), (created.Value<string>("appId"), created.Value<bool>("partial")));
    }

    // Reload app chosen from the list, not waiting: the reload is created (partial here) for the app's id with no
    // lookup, and the step goes on with the reload still queued.
    [Fact]
    public async Task Reload_app_by_id_without_waiting_creates_the_reload_and_goes_on()
    {
        var (listener, baseUrl) = ConnectorRunnerTests.Listen();
        using var server = listener;
        var seen = new ConcurrentQueue<(string Method, string Url, string Auth, string Body)>();
        using var stop = Serve(listener, seen, (method, url) =>
            method == "POST" && url == "/api/v1/reloads" ? (201, "{\"id\":\"rl-2\",\"appId\":\"app-2\",\"status\":\"QUEUED\"}")
            : (404, "{\"errors\":[{\"message\":\"not found\"}]}"));
        var (action, context) = Place(baseUrl);
        action.CommandReloadApp.AppDefinition.Type = QlikCloudAppDefinitionType.List;
        action.CommandReloadApp.AppDefinition.App.Id = "app-2";
        action.CommandReloadApp.PartialReload = true;
        action.CommandReloadApp.DontWaitUntilReloadFinishes = true;

        var result = await Task.Run(() => DispatchedRunnerTests.Dispatch(action, context));
        stop.Cancel();

        Assert.Equal("Id", Assert.Single(result.Fields).Name);
        var post = Assert.Single(seen);
        Assert.Equal(("POST", "/api/v1/reloads"), (post.Method, post.Url));
        var created = Newtonsoft.Json.Linq.JObject.Parse(post.Body);
        Assert.Equal(("app-2", true), (created.Value<string>("appId"), created.Value<bool>("partial")));
    }

    // A reload created as failed ends the wait at once (no status is asked) and fails the step. Its message would
    // carry the reload's log through a hidden-string format; the marker has no placeholder, so the F# format of the
    // runner fails to apply (an InvalidCastException) and the log is not shown.
    [Fact]
    public async Task A_failed_reload_fails_the_step()
    {
        var (listener, baseUrl) = ConnectorRunnerTests.Listen();
        using var server = listener;
        var seen = new ConcurrentQueue<(string Method, string Url, string Auth, string Body)>();
        using var stop = Serve(listener, seen, (method, url) =>
            method == "POST" && url == "/api/v1/reloads" ? (201, "{\"id\":\"rl-3\",\"appId\":\"app-3\",\"status\":\"FAILED\",\"log\":\"script error\"}")
            : (404, "{\"errors\":[{\"message\":\"not found\"}]}"));
        var (action, context) = Place(baseUrl);
        action.CommandReloadApp.AppDefinition.Type = QlikCloudAppDefinitionType.List;
        action.CommandReloadApp.AppDefinition.App.Id = "app-3";

        var error = await Assert.ThrowsAnyAsync<Exception>(() => Task.Run(() => DispatchedRunnerTests.Dispatch(action, context)));
        stop.Cancel();

        Assert.IsType<InvalidCastException>(error);
        Assert.Equal(("POST", "/api/v1/reloads"), Assert.Single(seen.Select(r => (r.Method, r.Url))));
    }

    // Delete file in a space, bound to no app: the files are listed in that space's data connection only (as the
    // tenant answers: no appId lists the files of no app), so a file of the same name in another space stays.
    [Fact]
    public async Task Delete_file_in_a_space_deletes_the_file_of_that_space()
    {
        var (listener, baseUrl) = ConnectorRunnerTests.Listen();
        using var server = listener;
        var seen = new ConcurrentQueue<(string Method, string Url, string Auth, string Body)>();
        var files = new[] { ("f-0", "dc-0", "sales.csv"), ("f-1", "dc-1", "sales.csv") };
        using var stop = Serve(listener, seen, (method, url) =>
            url == "/api/v1/spaces" ? (200, "{\"data\":[{\"id\":\"sp-1\",\"name\":\"Finance\"}]}")
            : url == "/api/v1/data-connections?ownerId=sp-1" ? (200, "{\"data\":[{\"id\":\"dc-1\",\"name\":\"DataFiles\",\"spaceId\":\"sp-1\"}]}")
            : method == "GET" && url.StartsWith("/api/v1/data-files") ? (200, "{\"data\":["
                + string.Join(",", files.Where(f => !url.Contains("connectionId=") || url.Contains("connectionId=" + f.Item2))
                    .Select(f => $"{{\"id\":\"{f.Item1}\",\"name\":\"{f.Item3}\"}}")) + "]}")
            : method == "DELETE" && url.StartsWith("/api/v1/data-files/") ? (204, "")
            : (404, "{\"errors\":[{\"message\":\"not found\"}]}"));
        var (action, context) = Place(baseUrl);
        action.CommandType = QlikCloudCommandType.DeleteFile;
        action.CommandDeleteFile.InSpace = true;
        action.CommandDeleteFile.SpaceName = new TypifiedText(TypifiedTextType.Text) { Value = "Finance" };
        action.CommandDeleteFile.BoundToApp = false;
        action.CommandDeleteFile.RemoteFilePath = new TypifiedText(TypifiedTextType.Text) { Value = "sales.csv" };

        await Task.Run(() => DispatchedRunnerTests.Dispatch(action, context));
        stop.Cancel();

        Assert.Equal("/api/v1/data-files/f-1", Assert.Single(seen, r => r.Method == "DELETE").Url);
    }
}
