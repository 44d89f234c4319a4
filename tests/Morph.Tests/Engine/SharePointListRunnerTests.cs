using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.FSContracts;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Morph.Tests.Engine;

// The SharePoint list import, export and command through the dispatch, against a SharePoint site on 127.0.0.1
// (basic sign-in) answering the REST API in its verbose form. The list driver's item query (RenderListDataAsStream),
// batch and item update paths are hidden strings, so those requests go below the markers.
public class SharePointListRunnerTests
{
    private const string Fields = "{\"d\":{\"results\":[{\"InternalName\":\"Title\",\"Title\":\"Title\",\"EntityPropertyName\":\"Title\",\"TypeAsString\":\"Text\",\"Hidden\":false,\"ReadOnlyField\":false}]}}";

    /// <summary>Answers each request by the first answer whose key its path holds (404 when none does), until stopped.</summary>
    private static async Task Serve(HttpListener listener, (string path, string json)[] answers, List<string> seen, CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            var context = await listener.GetContextAsync().WaitAsync(token);
            var url = WebUtility.UrlDecode(context.Request.RawUrl);
            lock (seen) seen.Add(context.Request.HttpMethod + " " + url + " " + new StreamReader(context.Request.InputStream).ReadToEnd());
            var answer = answers.FirstOrDefault(a => url.Contains(a.path)).json;
            context.Response.StatusCode = answer == null ? 404 : 200;
            context.Response.ContentType = "application/json;odata=verbose";
            await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(answer ?? "{}"));
            context.Response.Close();
        }
    }

    private static T Run<T>(Func<string, T> run, List<string> seen, params (string path, string json)[] answers)
    {
        var (listener, baseUrl) = ConnectorRunnerTests.Listen();
        using var _ = listener;
        using var stop = new CancellationTokenSource();
        var served = Serve(listener, answers.Append(("/_api/ContextInfo", "{\"d\":{\"GetContextWebInformation\":{\"FormDigestValue\":\"dg-1\"}}}")).ToArray(), seen, stop.Token);
        try { return run(baseUrl); }
        finally { stop.Cancel(); }
    }

    private static Morph.Engine.EvaluationContext Place<TAction>(TAction action, string baseUrl) where TAction : ActionBase, IActionWithDataConnector =>
        ConnectorRunnerTests.Place(action, action, new SharePointDataConnector
        {
            SiteUrl = baseUrl + "/sites/team", Subsite = "", AuthFlow = SharePointAuthFlow.Basic, UserName = "ann", Password = "secret",
        });

    // The item query goes out with an Accept header whose value is a hidden string, which HTTP refuses: the
    // import reads the list's columns and its default view and ends there.
    [Fact]
    public void Import_reads_the_default_view_columns_and_ends_at_the_item_query()
    {
        var seen = new List<string>();
        var action = new ImportSharePointListAction { ListTitle = new TypifiedText(TypifiedTextType.Text) { Value = "Tasks" } };

        var error = Run(baseUrl => Assert.ThrowsAny<Exception>(() => DispatchedRunnerTests.Dispatch(action, Place(action, baseUrl))), seen,
            ("/DefaultView", "{\"d\":{\"ViewQuery\":\"\",\"RowLimit\":30,\"Paged\":true,\"ViewFields\":{\"Items\":{\"results\":[\"Title\"]}}}}"),
            ("/fields", Fields));

        Assert.Contains(seen, s => s.StartsWith("GET /sites/team/_api/web/lists/GetByTitle('Tasks')/DefaultView?$expand=ViewFields"));
        Assert.Contains("_-1523455872", error.InnerException?.Message ?? error.Message);
    }

    // The batch of new items names its boundaries by a Guid format that is a hidden string, which Guid refuses:
    // the export reads the list's columns and item type and ends there.
    [Fact]
    public void Export_reads_the_list_columns_and_item_type_and_ends_at_the_batch()
    {
        var seen = new List<string>();
        var action = new ExportSharePointListAction { ListTitle = new TypifiedText(TypifiedTextType.Text) { Value = "Tasks" } };

        var error = Run(baseUrl =>
        {
            var placed = Place(action, baseUrl);
            action.FirstInput = new ActionMetaDataset(null)
            {
                Dataset = new Dataset(new[] { new Field("Title", new UncompressedColumn(new[] { Cell.NewText("Write report") })) }),
            };
            return Assert.Throws<FormatException>(() => DispatchedRunnerTests.Dispatch(action, placed));
        }, seen,
            ("/fields", Fields), ("_-1523457833", "{\"d\":{\"ListItemEntityTypeFullName\":\"SP.Data.TasksListItem\"}}"));

        Assert.Contains(seen, s => s.StartsWith("GET /sites/team/_api/web/lists/GetByTitle('Tasks')/fields"));
        Assert.Contains(seen, s => s.StartsWith("GET /sites/team/_api/web/lists/GetByTitle('Tasks')_-1523457833"));
        Assert.Contains("Format string", error.Message);
    }

    [Fact]
    public void Update_rows_command_sends_each_row_to_its_item()
    {
        var seen = new List<string>();
        var action = new SharePointListCommandAction { CommandType = SharePointListCommandType.UpdateRows, ListTitle = new TypifiedText(TypifiedTextType.Text) { Value = "Tasks" } };
        action.CommandUpdateRows.RowIdsColumnName = "ID";

        var result = Run(baseUrl =>
        {
            var placed = Place(action, baseUrl);
            action.FirstInput = new ActionMetaDataset(null)
            {
                Dataset = new Dataset(new[]
                {
                    new Field("ID", new UncompressedColumn(new[] { Cell.NewNumber(7m) })),
                    new Field("Title", new UncompressedColumn(new[] { Cell.NewText("Write report") })),
                }),
            };
            return DispatchedRunnerTests.Dispatch(action, placed);
        }, seen, ("/fields", Fields), ("/_-15234518867_-1523452368", "{\"d\":{}}"));

        var update = seen.Single(s => s.StartsWith("POST /sites/team/_api/web/lists/GetByTitle('Tasks')/_-15234518867_-1523452368"));
        var body = JObject.Parse(update.Substring(update.IndexOf('{')));
        Assert.Equal(("Title", "Write report"), ((string)body["_-1523452397"]![0]!["_-1523470424"], (string)body["_-1523452397"]![0]!["_-1523457612"]));
        Assert.Equal(new[] { "ID", "Title" }, result.Fields.Select(f => f.Name));
    }

    // The hidden Test B action, its SharePoint payload set to update items: the test dispatcher sends each row to its
    // item as the list command does, and the run gives the rows it sent.
    [Fact]
    public void Test_B_update_items_sends_each_row_to_its_item()
    {
        var seen = new List<string>();
        var action = new TestBAction { ActionPayload = new TestBAction.Sharepoint { Action = TestBAction.Sharepoint.SpAction.ListUpdateItems, ListName = "Tasks", IdColumnName = "ID" } };

        var result = Run(baseUrl =>
        {
            var placed = Place(action, baseUrl);
            action.FirstInput = new ActionMetaDataset(null)
            {
                Dataset = new Dataset(new[]
                {
                    new Field("ID", new UncompressedColumn(new[] { Cell.NewNumber(7m) })),
                    new Field("Title", new UncompressedColumn(new[] { Cell.NewText("Write report") })),
                }),
            };
            return DispatchedRunnerTests.Dispatch(action, placed);
        }, seen, ("/fields", Fields), ("/_-15234518867_-1523452368", "{\"d\":{}}"));

        Assert.Single(seen, s => s.StartsWith("POST /sites/team/_api/web/lists/GetByTitle('Tasks')/_-15234518867_-1523452368"));
        Assert.Equal(new[] { "ID", "Title" }, result.Fields.Select(f => f.Name));
        Assert.Equal(Cell.NewNumber(7m), result.Fields[0][0]);
    }
}
