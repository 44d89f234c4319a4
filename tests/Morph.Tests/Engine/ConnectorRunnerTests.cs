using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.TenTenData;
using Morph.Engine;
using Morph.FSContracts;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Morph.Tests.Engine;

// The connector runners as the dispatch calls them, each against a server on 127.0.0.1.
public class ConnectorRunnerTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("morph-runner").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    // A loopback HTTP service on a free port; host names it in the prefix and the address (an OpenID provider must be
    // "localhost" to be asked over plain HTTP).
    internal static (HttpListener listener, string baseUrl) Listen(string host = "127.0.0.1")
    {
        var socket = new TcpListener(IPAddress.Loopback, 0);
        socket.Start();
        var port = ((IPEndPoint)socket.LocalEndpoint).Port;
        socket.Stop();
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://{host}:{port}/");
        listener.Start();
        return (listener, $"http://{host}:{port}");
    }

    internal static async Task<(string url, string body)> Reply(HttpListener listener, string contentType, string body)
    {
        var context = await listener.GetContextAsync();
        var seen = (context.Request.RawUrl, await new StreamReader(context.Request.InputStream).ReadToEndAsync());
        context.Response.ContentType = contentType;
        await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(body));
        context.Response.Close();
        return seen;
    }

    /// <summary>
    /// Puts the action in a table of a new project, gives it a one-row input and names the connector as a
    /// shared one of the run.
    /// </summary>
    internal static EvaluationContext Place(ActionBase action, IActionWithDataConnector withConnector, DataConnectorBase connector)
    {
        var project = new Project();
        var table = new Table("T");
        project.StartModule.Groups[0].Tables.Add(table);
        table.Actions.Add(action);
        action.FirstInput = new ActionMetaDataset(null)
        {
            Dataset = new Dataset(new[] { new Field("Id", new UncompressedColumn(new[] { Cell.NewNumber(1m) })) }),
        };
        var shared = new DataConnectorCollection();
        if (connector != null)
        {
            connector.Name = "conn";
            shared.Add(connector);
            withConnector.SetDataConnectorReference("conn", true);
        }
        var config = new RunSessionConfig(shared, null, null, null, null, null);
        return new EvaluationContext(new Model(project.StartModule), config, CancellationToken.None, null, "test");
    }

    [Fact]
    public async Task OData_import_reads_the_entity_set_into_columns()
    {
        var (listener, baseUrl) = Listen();
        using var _ = listener;
        var served = Task.Run(async () =>
        {
            await Reply(listener, "application/xml",
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<edmx:Edmx Version=\"4.0\" xmlns:edmx=\"http://docs.oasis-open.org/odata/ns/edmx\">" +
                "<edmx:DataServices><Schema Namespace=\"Shop\" xmlns=\"http://docs.oasis-open.org/odata/ns/edm\">" +
                "<EntityType Name=\"Person\"><Key><PropertyRef Name=\"Id\"/></Key>" +
                "<Property Name=\"Id\" Type=\"Edm.Int64\"/><Property Name=\"Name\" Type=\"Edm.String\"/></EntityType>" +
                "<EntityContainer Name=\"Container\"><EntitySet Name=\"People\" EntityType=\"Shop.Person\"/></EntityContainer>" +
                "</Schema></edmx:DataServices></edmx:Edmx>");
            return await Reply(listener, "application/json", "{\"value\":[{\"Id\":1,\"Name\":\"Ann\"},{\"Id\":2,\"Name\":\"Bob\"}]}");
        });
        var action = new ImportODataAction { CommandType = ImportODataCommandType.ImportEntity };
        action.ImportEntity.EntityName = new TypifiedText(TypifiedTextType.Text) { Value = "People" };
        var context = Place(action, action, new WebLocationDataConnector { BaseUrl = baseUrl + "/odata" });

        var result = await ImportODataActions.ExecuteAsync(context, action);

        Assert.Equal("/odata/People", (await served).url);
        Assert.Equal(new[] { "Id", "Name" }, result.Fields.Select(f => f.Name));
        Assert.Equal(Cell.NewText("Bob"), result.Fields[1][1]);
    }

    [Fact]
    public async Task Ntfy_send_posts_the_message_and_passes_the_input_through()
    {
        var (listener, baseUrl) = Listen();
        using var _ = listener;
        var served = Task.Run(() => Reply(listener, "application/json", "{\"id\":\"m1\",\"event\":\"message\"}"));
        var action = new SendNtfyMessageAction
        {
            Topic = new TypifiedText(TypifiedTextType.Text) { Value = "builds" },
            ContentType = NtfyMessageContentType.ParameterizedText,
            ParameterizedText = "Load done",
            UseConnector = true,
        };
        var context = Place(action, action, new NtfyDataConnector { HostName = baseUrl + "/" });

        var result = await NtfyActions.RunNtfyAction(context, action);

        var body = JObject.Parse((await served).body);
        Assert.Equal(("builds", "Load done"), ((string)body["topic"], (string)body["message"]));
        Assert.Equal(new[] { "Id" }, result.Fields.Select(f => f.Name));
    }

    [Fact]
    public async Task Ntfy_send_fails_when_the_named_connector_is_not_found()
    {
        var action = new SendNtfyMessageAction
        {
            Topic = new TypifiedText(TypifiedTextType.Text) { Value = "builds" },
            ContentType = NtfyMessageContentType.ParameterizedText,
            ParameterizedText = "Load done",
        };
        var context = Place(action, action, null);
        // The connector is required even when the message is sent without it.
        action.SetDataConnectorReference("missing", true);

        var error = await Assert.ThrowsAsync<Exception>(() => NtfyActions.RunNtfyAction(context, action));

        // The shared set is searched for the name and the step fails naming the connector.
        Assert.StartsWith("data connector missing", error.Message);
    }

    [Fact]
    public async Task Ask_ai_sends_both_prompts_and_gives_the_answer_with_its_usage()
    {
        var (listener, baseUrl) = Listen();
        using var _ = listener;
        var served = Task.Run(() => Reply(listener, "application/json",
            "{\"choices\":[{\"index\":0,\"message\":{\"role\":\"assistant\",\"content\":\"Yes.\"}}]," +
            "\"usage\":{\"prompt_tokens\":12,\"completion_tokens\":2,\"total_tokens\":14}}"));
        var action = new AskAiAction { SystemPromptText = "Be brief.", UserPromptText = "Ready?", AddColumnsWithUsageInfo = true };
        var context = Place(action, action, new OpenAiCompatibleDataConnector { BaseUrl = baseUrl + "/v1", ApiKey = "k-1", ModelName = "tiny" });

        var result = await AskAiActions.RunAskAiAsync(context, action);

        var (url, request) = await served;
        var body = JObject.Parse(request);
        Assert.Equal("/v1/chat/completions", url);
        Assert.Equal("Be brief.", (string)body["messages"]![0]!["content"]);
        Assert.Equal("Ready?", (string)body["messages"]![1]!["content"]![0]!["text"]);
        Assert.Equal(new[] { Cell.NewText("Yes."), Cell.NewNumber(2m), Cell.NewNumber(12m) }, result.Fields.Select(f => f[0]));
    }

    [Fact]
    public async Task Download_file_writes_the_served_file_and_passes_the_input_through()
    {
        var (listener, baseUrl) = Listen();
        using var _ = listener;
        var served = Task.Run(() => Reply(listener, "text/csv", "a,b\n1,2\n"));
        var target = Path.Combine(_folder, "report.csv");
        var action = new DownloadFileAction
        {
            Url = new Morph.CSContracts.TypifiedExpression(baseUrl + "/files/report.csv", TypifiedExpressionType.Constant),
            FileName = new TypifiedPath(target, false),
            FileExistsOption = FileExistsOptionWithRename.Overwrite,
        };
        var context = Place(action, null, null);

        var result = NetworkActionRunners.DownloadFile(context, action);

        Assert.Equal("/files/report.csv", (await served).url);
        Assert.Equal("a,b\n1,2\n", File.ReadAllText(target));
        Assert.Equal(new[] { "Id" }, result.Fields.Select(f => f.Name));
    }

    // Export to 1010data: the dispatch hands the table to the 1010data driver, which writes the table tree and the
    // data file and runs the uploader, TenUp.exe beside the engine (here a link to a program that ends with code 0).
    [Fact]
    public void TenTenData_export_runs_the_uploader_and_passes_the_input_through()
    {
        string tenUp = TenTenDataExportDriver.GetDefaultTenUpPath();
        File.Delete(tenUp);
        File.CreateSymbolicLink(tenUp, "/bin/true");
        try
        {
            var action = new ExportTenTenDataAction { Mode = TenTenDataExportMode.Replace };
            action.TableDefinition.TablePath = new TypifiedText("sales.totals");
            var context = Place(action, action, new TenTenDataConnector { Login = "user", Password = "secret" });

            var result = DispatchedRunnerTests.Dispatch(action, context);

            Assert.Equal(new[] { "Id" }, result.Fields.Select(f => f.Name));
        }
        finally
        {
            File.Delete(tenUp);
        }
    }
}
