using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Xunit;

namespace Morph.Tests.Engine;

// The Qlik Sense command (QlikSenseCommandAction) as the dispatch runs it, against a server on 127.0.0.1 that answers
// as Qlik Sense does: the hub sets the session cookie, the repository API (qrs) starts a task synchronously and gives
// the run's execution result.
public class QlikSenseCommandRunnerTests
{
    // Trigger QMC task starts the task with the session's cookie and the cross-site key (query and header), waits for
    // its execution result and passes the input on once the run has finished with success.
    [Fact]
    public async Task Trigger_task_starts_the_task_and_waits_for_its_successful_run()
    {
        var (listener, baseUrl) = ConnectorRunnerTests.Listen();
        using var server = listener;
        var taskId = Guid.NewGuid();
        var executionId = Guid.NewGuid();
        var seen = new ConcurrentQueue<(string Method, string Url, string Key, string Cookie)>();
        using var stop = new CancellationTokenSource();
        _ = Task.Run(async () =>
        {
            while (!stop.IsCancellationRequested)
            {
                var context = await listener.GetContextAsync().WaitAsync(stop.Token);
                var url = WebUtility.UrlDecode(context.Request.RawUrl)!;
                seen.Enqueue((context.Request.HttpMethod, url, context.Request.Headers["X-Qlik-Xrfkey"], context.Request.Headers["Cookie"]));
                var body = "{}";
                if (url == "/hub")
                    context.Response.AppendHeader("Set-Cookie", "X-Qlik-Session=s1; Path=/");
                else if (url.StartsWith($"/qrs/task/{taskId}/start/synchronous?"))
                    body = $"{{\"value\":\"{executionId}\"}}";
                else if (url.StartsWith("/qrs/executionresult/full?"))
                    body = $"[{{\"id\":\"{Guid.NewGuid()}\",\"executionID\":\"{executionId}\",\"status\":7}}]";
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(body));
                context.Response.Close();
            }
        });
        var action = new QlikSenseCommandAction { CommandType = QlikSenseCommandType.RunTask };
        action.CommandRunTask.Task = new QlikTask(taskId, "Reload sales", "Everyone");
        var context = ConnectorRunnerTests.Place(action, action, new QlikServerDataConnector { Host = "127.0.0.1", Port = new Uri(baseUrl).Port, Account = "svc", Password = "pw" });

        var result = await Task.Run(() => DispatchedRunnerTests.Dispatch(action, context));
        stop.Cancel();

        Assert.Equal("Id", Assert.Single(result.Fields).Name);
        var start = Assert.Single(seen, r => r.Url.StartsWith("/qrs/task/"));
        Assert.Equal(("POST", "s1"), (start.Method, start.Cookie?.Split('=').Last()));
        Assert.Contains("xrfkey=" + start.Key, start.Url);
        Assert.Contains(seen, r => r.Url.EndsWith($"filter=ExecutionID eq {executionId}"));
    }
}
