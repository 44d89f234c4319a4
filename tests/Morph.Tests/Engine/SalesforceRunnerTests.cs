using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.OAuth2;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Morph.Tests.Engine;

// The Salesforce import, export and command through the dispatch, against a Salesforce instance on 127.0.0.1 (the
// connector signed in: its session holds a valid access token). The driver's REST path below the instance URL
// (services/data/vNN.N/) is a hidden string, so its requests go below the marker.
public class SalesforceRunnerTests
{
    private static SalesforceDataConnector Connector(string baseUrl) => new SalesforceDataConnector
    {
        InstanceURI = baseUrl + "/",
        OAuth2Session = new OAuth2SessionToken { AccessToken = "at-1", RefreshToken = "rt-1", AccessTokenExpiration = DateTime.UtcNow.AddHours(1) },
    };

    /// <summary>A Bulk API 2.0 ingest job: created, its CSV uploaded, closed, then found complete.</summary>
    private static Task<(string url, string body)[]> ServeJob(HttpListener listener) => Task.Run(async () => new[]
    {
        await ConnectorRunnerTests.Reply(listener, "application/json", "{\"id\":\"750J1\",\"state\":\"Open\"}"),
        await ConnectorRunnerTests.Reply(listener, "text/plain", ""),
        await ConnectorRunnerTests.Reply(listener, "application/json", "{\"id\":\"750J1\",\"state\":\"UploadComplete\"}"),
        await ConnectorRunnerTests.Reply(listener, "application/json",
            "{\"id\":\"750J1\",\"state\":\"JobComplete\",\"numberRecordsProcessed\":1,\"numberRecordsFailed\":0}"),
    });

    // The query path and the records path of the answer are hidden strings too: the import sends its SOQL
    // below the marker path with the access token and reads no records at the marker path of the answer.
    [Fact]
    public async Task Import_sends_the_soql_statement_with_the_access_token()
    {
        var (listener, baseUrl) = ConnectorRunnerTests.Listen();
        using var _ = listener;
        string authorization = null;
        var served = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            authorization = context.Request.Headers["Authorization"];
            var url = context.Request.RawUrl;
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync("{\"totalSize\":1,\"done\":true,\"records\":[{\"Id\":\"001A\",\"Name\":\"Acme\"}]}"u8.ToArray());
            context.Response.Close();
            return url;
        });
        var action = new ImportSalesforceAction { Mode = ImportSalesforceMode.CustomSOQL, Statement = "SELECT Id, Name FROM Account" };
        var context = ConnectorRunnerTests.Place(action, action, Connector(baseUrl));

        var result = DispatchedRunnerTests.Dispatch(action, context);

        Assert.Equal("/_-1523474347_-1523473650SELECT%20Id%2C%20Name%20FROM%20Account", await served);
        Assert.Equal("Bearer at-1", authorization);
        Assert.Empty(result.Fields);
    }

    [Fact]
    public async Task Export_inserts_the_rows_through_a_bulk_job_and_passes_the_input_through()
    {
        var (listener, baseUrl) = ConnectorRunnerTests.Listen();
        using var _ = listener;
        var served = ServeJob(listener);
        var action = new ExportSalesforceAction { ObjectName = new TypifiedText(TypifiedTextType.Text) { Value = "Account" } };
        var context = ConnectorRunnerTests.Place(action, action, Connector(baseUrl));

        var result = DispatchedRunnerTests.Dispatch(action, context);

        var requests = await served;
        var job = JObject.Parse(requests[0].body);
        Assert.Equal(("/_-1523474347jobs/ingest", "Account", "insert"), (requests[0].url, (string)job["object"], (string)job["operation"]));
        Assert.Equal(("/_-1523474347jobs/ingest/750J1/batches", "Id\n1\n"), requests[1]);
        Assert.Equal("UploadComplete", (string)JObject.Parse(requests[2].body)["state"]);
        Assert.Equal(new[] { "Id" }, result.Fields.Select(f => f.Name));
    }

    [Fact]
    public async Task Delete_command_deletes_the_records_of_the_id_column()
    {
        var (listener, baseUrl) = ConnectorRunnerTests.Listen();
        using var _ = listener;
        var served = ServeJob(listener);
        var action = new SalesforceCommandAction { CommandType = SalesforceCommandType.Delete, ObjectName = new TypifiedText(TypifiedTextType.Text) { Value = "Account" } };
        action.CommandDelete.RecordIdsColumnName = "Id";
        var context = ConnectorRunnerTests.Place(action, action, Connector(baseUrl));

        var result = DispatchedRunnerTests.Dispatch(action, context);

        var requests = await served;
        Assert.Equal("delete", (string)JObject.Parse(requests[0].body)["operation"]);
        Assert.Equal("Id\n1\n", requests[1].body);
        Assert.Equal(new[] { "Id" }, result.Fields.Select(f => f.Name));
    }
}
