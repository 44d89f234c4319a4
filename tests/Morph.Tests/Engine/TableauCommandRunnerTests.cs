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
using Xunit;

namespace Morph.Tests.Engine;

// The Tableau Server command (TableauCommandAction) as the dispatch runs it, against a server on 127.0.0.1 that answers
// as the Tableau REST API does: serverinfo tells the API version, sign-in gives the token and the site id, and the
// site requests carry the token in X-Tableau-Auth.
public class TableauCommandRunnerTests : IDisposable
{
    private const string Ns = "http://tableau.com/api";
    private readonly string _folder = Directory.CreateTempSubdirectory("morph-tableau").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    private sealed record Seen(string Method, string Url, string Token, string Body);

    /// <summary>
    /// Serves serverinfo (REST API 3.19), sign-in (token "t1" on site "site-9") and, for every other request, what
    /// answer gives for its method and decoded URL (status, content type, body); each request is logged.
    /// </summary>
    private static CancellationTokenSource Serve(HttpListener listener, ConcurrentQueue<Seen> seen, Func<string, string, (int, string, byte[])> answer)
    {
        var stop = new CancellationTokenSource();
        _ = Task.Run(async () =>
        {
            while (!stop.IsCancellationRequested)
            {
                var context = await listener.GetContextAsync().WaitAsync(stop.Token);
                var request = context.Request;
                var url = WebUtility.UrlDecode(request.RawUrl)!;
                var body = await new StreamReader(request.InputStream).ReadToEndAsync();
                seen.Enqueue(new Seen(request.HttpMethod, url, request.Headers["X-Tableau-Auth"], body));
                (int status, string type, byte[] bytes) reply = url switch
                {
                    "/api/2.4/serverinfo" => (200, "application/xml", Xml("<serverInfo><productVersion build=\"20231.0\">2023.1.0</productVersion><restApiVersion>3.19</restApiVersion></serverInfo>")),
                    "/api/3.19/auth/signin" => (200, "application/xml", Xml("<credentials token=\"t1\"><site id=\"site-9\" contentUrl=\"sales\"/><user id=\"u-1\"/></credentials>")),
                    _ => answer(request.HttpMethod, url),
                };
                context.Response.StatusCode = reply.status;
                context.Response.ContentType = reply.type;
                await context.Response.OutputStream.WriteAsync(reply.bytes);
                context.Response.Close();
            }
        });
        return stop;
    }

    private static byte[] Xml(string inner) => Encoding.UTF8.GetBytes($"<tsResponse xmlns=\"{Ns}\">{inner}</tsResponse>");

    private static (int, string, byte[]) NotFound => (404, "application/xml", Xml("<error code=\"404000\"><summary>Resource Not Found</summary><detail>Not served here.</detail></error>"));

    private static TableauDataConnector Connector(string baseUrl) => new() { Host = baseUrl, Account = "ann", Password = "pw", SiteID = "sales" };

    // Run extract refresh task: the site's refresh tasks are listed, the workbook named by the step is looked up by
    // name, and the task that refreshes that workbook is run; the step passes its input on.
    [Fact]
    public async Task Refresh_runs_the_extract_refresh_task_of_the_named_workbook()
    {
        var (listener, baseUrl) = ConnectorRunnerTests.Listen();
        using var server = listener;
        var seen = new ConcurrentQueue<Seen>();
        using var stop = Serve(listener, seen, (method, url) => (method, url) switch
        {
            ("GET", "/api/3.19/sites/site-9/tasks/extractRefreshes") => (200, "application/xml", Xml(
                "<tasks>" +
                "<task><extractRefresh id=\"task-ds\" priority=\"50\" consecutiveFailedCount=\"0\" type=\"RefreshAll\"><schedule id=\"s-1\" name=\"Nightly\"/><datasource id=\"ds-1\"/></extractRefresh></task>" +
                "<task><extractRefresh id=\"task-wb\" priority=\"50\" consecutiveFailedCount=\"0\" type=\"RefreshAll\"><schedule id=\"s-1\" name=\"Nightly\"/><workbook id=\"wb-2\"/></extractRefresh></task>" +
                "</tasks>")),
            ("GET", "/api/3.19/sites/site-9/workbooks?filter=name:eq:Sales Overview") => (200, "application/xml", Xml(
                "<pagination pageNumber=\"1\" pageSize=\"100\" totalAvailable=\"1\"/>" +
                "<workbooks><workbook id=\"wb-2\" name=\"Sales Overview\" webpageUrl=\"http://t/#/workbooks/2\"><project id=\"p-1\" name=\"Default\"/></workbook></workbooks>")),
            ("POST", "/api/3.19/sites/site-9/tasks/extractRefreshes/task-wb/runNow") => (200, "application/xml", Xml(
                "<job id=\"job-5\" mode=\"Asynchronous\" type=\"RefreshExtract\" createdAt=\"2026-12-16T16:00:00Z\"/>")),
            _ => NotFound,
        });
        var action = new TableauCommandAction { CommandType = TableauCommandType.Refresh };
        action.CommandRefresh.Task = new TableauTask(TableauTaskType.Workbook, "Sales Overview");
        var context = ConnectorRunnerTests.Place(action, action, Connector(baseUrl));

        var result = await Task.Run(() => DispatchedRunnerTests.Dispatch(action, context));
        stop.Cancel();

        Assert.Equal("Id", Assert.Single(result.Fields).Name);
        var run = Assert.Single(seen, r => r.Url.EndsWith("/runNow"));
        Assert.Equal(new Seen("POST", "/api/3.19/sites/site-9/tasks/extractRefreshes/task-wb/runNow", "t1", "<tsRequest />"), run);
        Assert.Equal(new[] { "/api/2.4/serverinfo", "/api/3.19/auth/signin", "/api/3.19/sites/site-9/tasks/extractRefreshes" }, seen.Take(3).Select(r => r.Url));
    }

    // Run flow: the flow is found by name, its parameters are read to map the step's parameter names to their ids,
    // and the flow is run with the overrides in the request's flowRunSpec.
    [Fact]
    public async Task Run_flow_runs_the_named_flow_with_its_parameter_overrides()
    {
        var (listener, baseUrl) = ConnectorRunnerTests.Listen();
        using var server = listener;
        var seen = new ConcurrentQueue<Seen>();
        const string flow = "<flow id=\"f-3\" name=\"Clean sales\" description=\"\" webpageUrl=\"http://t/#/flows/3\">";
        using var stop = Serve(listener, seen, (method, url) => (method, url) switch
        {
            ("GET", "/api/3.19/sites/site-9/flows?filter=name:eq:Clean sales") => (200, "application/xml", Xml(
                "<pagination pageNumber=\"1\" pageSize=\"100\" totalAvailable=\"1\"/><flows>" + flow + "<project id=\"p-1\" name=\"Default\"/></flow></flows>")),
            ("GET", "/api/3.19/sites/site-9/flows/f-3") => (200, "application/xml", Xml(
                flow + "<parameters><parameter id=\"prm-1\" type=\"string\" name=\"Region\" description=\"\" value=\"All\" isRequired=\"false\"><domain type=\"any\"/></parameter></parameters></flow>")),
            ("POST", "/api/3.19/sites/site-9/flows/f-3/run") => (200, "application/xml", Xml(
                "<job id=\"job-6\" mode=\"Asynchronous\" type=\"RunFlow\" createdAt=\"2026-12-16T16:00:00Z\"/>")),
            _ => NotFound,
        });
        var action = new TableauCommandAction { CommandType = TableauCommandType.RunFlow };
        action.CommandRunFlow.FlowName = "Clean sales";
        action.CommandRunFlow.Parameters.Add(new TableauFlowParameter("Region", new TypifiedText(TypifiedTextType.Text) { Value = "North" }));
        var context = ConnectorRunnerTests.Place(action, action, Connector(baseUrl));

        var result = await Task.Run(() => DispatchedRunnerTests.Dispatch(action, context));
        stop.Cancel();

        Assert.Equal("Id", Assert.Single(result.Fields).Name);
        var run = Assert.Single(seen, r => r.Url.EndsWith("/run"));
        Assert.Equal(new Seen("POST", "/api/3.19/sites/site-9/flows/f-3/run", "t1",
            "<tsRequest><flowRunSpec flowId=\"f-3\"><flowParameterSpecs><flowParameterSpec parameterId=\"prm-1\" overrideValue=\"North\" /></flowParameterSpecs></flowRunSpec></tsRequest>"), run);
    }

    // Download workbook view as PDF: the view's PDF is asked for with the step's page size, orientation and vf_
    // filters, and written to the file the step names; the step passes its input on.
    [Fact]
    public async Task Download_workbook_view_writes_the_view_pdf_to_the_named_file()
    {
        var (listener, baseUrl) = ConnectorRunnerTests.Listen();
        using var server = listener;
        var seen = new ConcurrentQueue<Seen>();
        var pdf = Encoding.ASCII.GetBytes("%PDF-1.4\n% view v-7\n%%EOF\n");
        using var stop = Serve(listener, seen, (method, url) => (method, url) switch
        {
            ("GET", "/api/3.19/sites/site-9/views/v-7/pdf?type=A4&orientation=Landscape&vf_Sales Region=North East") => (200, "application/pdf", pdf),
            _ => NotFound,
        });
        var path = Path.Combine(_folder, "view.pdf");
        var action = new TableauCommandAction { CommandType = TableauCommandType.DownloadWorkbookView };
        var download = action.CommandDownloadWorkbookView;
        download.ViewId = "v-7";
        download.FileName = new TypifiedPath(path, TypifiedPathType.Path);
        download.PageSize = PageSize.A4;
        download.PageOrientation = PageOrientation.Landscape;
        download.Filters.Add(new TableauFilter { Name = "Sales Region", Value = new TypifiedText(TypifiedTextType.Text) { Value = "North East" } });
        var context = ConnectorRunnerTests.Place(action, action, Connector(baseUrl));

        var result = await Task.Run(() => DispatchedRunnerTests.Dispatch(action, context));
        stop.Cancel();

        Assert.Equal("Id", Assert.Single(result.Fields).Name);
        Assert.Equal(pdf, File.ReadAllBytes(path));
        var get = Assert.Single(seen, r => r.Url.Contains("/pdf"));
        Assert.Equal(("GET", "t1"), (get.Method, get.Token));
    }
}
