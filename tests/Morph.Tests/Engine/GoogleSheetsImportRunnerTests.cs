using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2.Responses;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Morph.Tests.Engine;

// The Google Sheets import and export runners as the dispatch calls them, against Drive and Sheets answers of a server on 127.0.0.1.
[Collection("Drive base URI")]
public class GoogleSheetsImportRunnerTests
{
    private static readonly string Spreadsheet = JsonConvert.SerializeObject(new
    {
        spreadsheetId = "s1",
        spreadsheetUrl = "https://sheets/s1",
        sheets = new[]
        {
            new { properties = new { sheetId = 0, title = "Orders", sheetType = "GRID" } },
            new { properties = new { sheetId = 1, title = "Chart1", sheetType = "OBJECT" } },
        },
    });

    internal static async Task Serve(HttpListener listener, Func<string, string> answer, CancellationToken token, List<string> seen = null)
    {
        while (!token.IsCancellationRequested)
        {
            var context = await listener.GetContextAsync().WaitAsync(token);
            if (seen != null)
            {
                // The Google client sends its request bodies gzipped.
                var sent = context.Request.Headers["Content-Encoding"] == "gzip" ? new GZipStream(context.Request.InputStream, CompressionMode.Decompress) : context.Request.InputStream;
                seen.Add(context.Request.HttpMethod + " " + WebUtility.UrlDecode(context.Request.RawUrl) + " " + new StreamReader(sent).ReadToEnd());
            }
            var body = answer(WebUtility.UrlDecode(context.Request.RawUrl));
            context.Response.StatusCode = body == null ? 404 : 200;
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(body ?? "{\"error\":{\"code\":404,\"message\":\"not found\"}}"));
            context.Response.Close();
        }
    }

    /// <summary>A connector authorized before: its store holds a token that is still valid.</summary>
    internal static GoogleDriveDataConnector AuthorizedConnector()
    {
        var store = new GoogleConnectorDataStore(new KeyValuePairCollection());
        store.StoreAsync("user", new TokenResponse { AccessToken = "at", RefreshToken = "rt", ExpiresInSeconds = 3600, IssuedUtc = DateTime.UtcNow }).Wait();
        var saved = new GoogleDriveDataConnector();
        saved.setstore(store);
        var xml = saved.Save("conn");
        xml.SetAttributeValue("WasAuthorized", true);
        var connector = new GoogleDriveDataConnector();
        connector.Read(xml);
        return connector;
    }

    private static async Task<ActionResult> Import(string sheetName)
    {
        var (listener, baseUrl) = ConnectorRunnerTests.Listen();
        using var server = listener;
        Morph.DataDrivers.GoogleApi.Drive.GoogleDriveUtil.DriveBaseUri = baseUrl + "/drive/v3/";
        Google.Apis.Sheets.v4.SheetsService.DefaultBaseUri = baseUrl + "/";
        using var stop = new CancellationTokenSource();
        _ = Serve(listener, url =>
        {
            if (url.StartsWith("/drive/v3/files/root"))
                return "{\"id\":\"root0\",\"name\":\"My Drive\",\"mimeType\":\"application/vnd.google-apps.folder\"}";
            if (url.StartsWith("/drive/v3/files?"))
                return "{\"files\":[{\"id\":\"s1\",\"name\":\"Sales\",\"mimeType\":\"application/vnd.google-apps.spreadsheet\",\"parents\":[\"root0\"]}]}";
            if (url.StartsWith("/v4/spreadsheets/s1/values/Orders"))
                return "{\"range\":\"Orders!A1:B3\",\"majorDimension\":\"ROWS\",\"values\":[[\"Id\",\"Name\"],[1,\"Ann\"],[2,\"Bob\"]]}";
            if (url.StartsWith("/v4/spreadsheets/s1"))
                return Spreadsheet;
            return null;
        }, stop.Token);
        var action = new ImportGoogleSheetsAction
        {
            SpreadsheetName = new TypifiedText(TypifiedTextType.Text) { Value = "/Sales" },
            SheetName = new TypifiedText(TypifiedTextType.Text) { Value = sheetName },
        };
        var context = ConnectorRunnerTests.Place(action, action, AuthorizedConnector());
        try
        {
            // The Sheets throttle allows its first calls at once; it must not hold them for a period.
            return await GoogleSheetsImportFlow.RunImportAsTask(context, action).WaitAsync(TimeSpan.FromSeconds(20));
        }
        finally
        {
            stop.Cancel();
        }
    }

    [Fact]
    public async Task Import_reads_the_named_worksheet_with_its_header_row()
    {
        var result = await Import("Orders");

        Assert.Equal(new[] { "Id", "Name" }, result.Fields.Select(f => f.Name));
        Assert.Equal(new[] { Cell.NewNumber(1m), Cell.NewNumber(2m) }, Enumerable.Range(0, 2).Select(i => result.Fields[0][i]));
        Assert.Equal(Cell.NewText("Bob"), result.Fields[1][1]);
    }

    [Fact]
    public async Task Import_of_a_chart_sheet_fails_as_not_a_worksheet()
    {
        var error = await Assert.ThrowsAsync<Exception>(() => Import("Chart1"));

        Assert.Equal("Sheet 'Chart1' is not a worksheet", error.Message);
    }

    // Export into a new sheet of an existing spreadsheet: the sheet is added, the header and rows appended to it.
    [Fact]
    public void Export_adds_a_sheet_to_the_spreadsheet_and_appends_the_header_and_rows()
    {
        var (listener, baseUrl) = ConnectorRunnerTests.Listen();
        using var server = listener;
        Morph.DataDrivers.GoogleApi.Drive.GoogleDriveUtil.DriveBaseUri = baseUrl + "/drive/v3/";
        Google.Apis.Sheets.v4.SheetsService.DefaultBaseUri = baseUrl + "/";
        using var stop = new CancellationTokenSource();
        var seen = new List<string>();
        _ = Serve(listener, url =>
        {
            if (url.StartsWith("/drive/v3/files/root"))
                return "{\"id\":\"root0\",\"name\":\"My Drive\",\"mimeType\":\"application/vnd.google-apps.folder\"}";
            if (url.StartsWith("/drive/v3/files?"))
                return "{\"files\":[{\"id\":\"s1\",\"name\":\"Sales\",\"mimeType\":\"application/vnd.google-apps.spreadsheet\",\"parents\":[\"root0\"]}]}";
            if (url.StartsWith("/v4/spreadsheets/s1"))
                return Spreadsheet;
            return null;
        }, stop.Token, seen);
        var action = new ExportGoogleSheetsAction { Mode = ExportGoogleSheetsMode.SelectExistingSpreadsheet };
        action.ExistingSpreadsheetDefinition.FilePath.Value = "/Sales";
        action.ExistingSpreadsheetDefinition.SheetMode = ExportGoogleSheetsSheetMode.CreateNew;
        action.ExistingSpreadsheetDefinition.NewSheetDefinition.SheetName.Value = "Totals";
        var connector = AuthorizedConnector();
        connector.FullAccess = true;
        var context = ConnectorRunnerTests.Place(action, action, connector);
        action.FirstInput.Dataset = new Dataset(new[]
        {
            DispatchedRunnerTests.Column("Shop", Cell.NewText("Oslo"), Cell.NewText("Rome")),
            DispatchedRunnerTests.Column("Amount", Cell.NewNumber(5m), Cell.NewNumber(7.5m)),
        });
        try
        {
            var result = DispatchedRunnerTests.Dispatch(action, context);

            Assert.Equal(new[] { "Shop", "Amount" }, result.Fields.Select(f => f.Name));
            var updates = seen.Where(r => r.StartsWith("POST /v4/spreadsheets/s1:batchUpdate")).Select(r => JObject.Parse(r.Substring(r.IndexOf('{')))).ToList();
            var added = (JObject)updates[0]["requests"][0]["addSheet"]["properties"];
            Assert.Equal("Totals", (string)added["title"]);
            Assert.Equal(new[] { 2, 3 }, new[] { (int)added["gridProperties"]["columnCount"], (int)added["gridProperties"]["rowCount"] });
            var rows = updates[1]["requests"][0]["appendCells"]["rows"].Select(r => r["values"].Select(v => v["userEnteredValue"].First.First.ToString()));
            Assert.Equal(new[] { "Shop,Amount", "Oslo,5", "Rome,7.5" }, rows.Select(r => string.Join(",", r)));
            Assert.Equal((int)added["sheetId"], (int)updates[1]["requests"][0]["appendCells"]["sheetId"]);
        }
        finally
        {
            stop.Cancel();
        }
    }
}
