using System.Collections.Specialized;
using System.Net;
using System.Text;
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.Server.Sdk.Model;
using Xunit;

namespace Morph.Tests.Drivers;

// The flags the desktop's catalog and computation calls set, as the server's actions (api/v1/space/{space}/...) read them.
public class CatalogQueryFlagTests
{
    private static async Task<NameValueCollection> QueryOf(Func<ExtendedMorphServerApiClient, Task> call)
    {
        var (listener, baseUrl) = Morph.Tests.Engine.ConnectorRunnerTests.Listen();
        using var server = listener;
        var query = new TaskCompletionSource<NameValueCollection>();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); } catch { return; }
                query.TrySetResult(context.Request.QueryString);
                context.Response.StatusCode = 404;
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes("{\"error\":{\"code\":\"NotFound\",\"message\":\"No item\"}}"));
                context.Response.Close();
            }
        });
        using var client = new ExtendedMorphServerApiClient(new Uri(baseUrl + "/"));
        await call(client);
        return await query.Task;
    }

    /// <summary>
    /// The catalog item dialog opens an item with every include flag set (CatalogOperations.GetItemAsync); the
    /// server's entry action (catalog/{id}) reads the commands flag as "commands".
    /// </summary>
    [Fact]
    public async Task Catalog_entry_asked_with_commands_sends_the_commands_flag_the_server_reads()
    {
        var query = await QueryOf(client => client.CatalogGetEntity(ApiSession.Anonymous("sales"), "sales", Guid.NewGuid(), false, false, true, false, CancellationToken.None));

        Assert.Equal("True", query["commands"]);
    }

    /// <summary>
    /// The catalog browser lists a folder with the metric values (CatalogOperations: CatalogListRecordsAsync with
    /// includeMetricValues true); the server's list action (catalog/list/{id}) reads the flag as "metricValues".
    /// </summary>
    [Fact]
    public async Task Catalog_list_asked_with_metric_values_sends_the_flag_the_server_reads()
    {
        var query = await QueryOf(client => client.CatalogListRecordsAsync(ApiSession.Anonymous("sales"), "sales", Guid.NewGuid(), true, 0, 100, CancellationToken.None));

        Assert.Equal("True", query["metricValues"]);
    }

    /// <summary>
    /// The computation monitor lists the user's catalog computations with their extended info when asked
    /// (ComputationMonitor: GetMyComputationsAsync(..., loadExtendedInfo, ...)); the server's list action
    /// (computations/list/catalog/my) reads the flag as "extendedMode".
    /// </summary>
    [Fact]
    public async Task My_computations_asked_with_extended_info_send_the_flag_the_server_reads()
    {
        var query = await QueryOf(client => client.GetMyComputationsAsync(ApiSession.Anonymous("sales"), "sales", true, CancellationToken.None));

        Assert.Equal("True", query["extendedMode"]);
    }

    /// <summary>
    /// The server repository's state provider deletes a connector's state for good when asked (MorphServerMutableStateProvider
    /// .DeleteState(key, softDelete: false)); the server's delete action (mutable/{connector}/{key}) reads the flag as
    /// "softDelete" and soft-deletes without it.
    /// </summary>
    [Fact]
    public async Task A_hard_state_delete_sends_the_flag_the_server_reads()
    {
        var key = new Morph.CSContracts.MutableStateProvider.MutableStateCompositeKey(Guid.NewGuid(), "type", "id");
        var query = await QueryOf(client => client.MutableStateDelete(ApiSession.Anonymous("sales"), "sales", key, false, CancellationToken.None));

        Assert.Equal("False", query["softDelete"]);
    }

    /// <summary>
    /// The catalog creates a folder inside the one selected (CatalogOperations, CatalogDriver: CatalogCreateDirectory with
    /// the parent's id); the server's create action (catalog/directory) reads the parent as "parent".
    /// </summary>
    [Fact]
    public async Task A_folder_created_in_a_folder_sends_the_parent_the_server_reads()
    {
        var parent = Guid.NewGuid();
        var query = await QueryOf(client => client.CatalogCreateDirectory(ApiSession.Anonymous("sales"), "sales", "Reports", parent, CancellationToken.None));

        Assert.Equal(parent.ToString(), query["parent"]);
    }

    /// <summary>
    /// The computation dialog asks a catalog item's parameters with its file upload parameters
    /// (ComputationDialog: CatalogGetEntityParametersAsync(..., true)); the server's parameters action
    /// (catalog/item/{id}/parameters) reads the flag as "includeUploadParameters".
    /// </summary>
    [Fact]
    public async Task Item_parameters_asked_with_upload_parameters_send_the_flag_the_server_reads()
    {
        var query = await QueryOf(client => client.CatalogGetEntityParametersAsync(ApiSession.Anonymous("sales"), "sales", Guid.NewGuid(), CancellationToken.None, true));

        Assert.Equal("True", query["includeUploadParameters"]);
    }

    /// <summary>
    /// The catalog search asks for items whose property equals a text (SearchOptions.ShouldEqual, joined by
    /// FromKeyValuePairs); the server's find action (catalog/find) reads "require" back into pairs with
    /// StringUtil.ToKeyValuePairs(text, '~'). A text ending with "=" (escaped on the way) is read back whole.
    /// </summary>
    [Fact]
    public async Task Catalog_search_for_a_text_ending_with_an_equals_sign_keeps_that_filter()
    {
        var options = new ExtendedMorphServerApiClient.SearchOptions { ShouldEqual = [("Code", "QQ==")] };
        var query = await QueryOf(client => client.CatalogSearchRecordsAsync(ApiSession.Anonymous("sales"), "sales", options, 0, 10, CancellationToken.None));

        var pair = Assert.Single(Morph.CSContracts.Util.StringUtil.ToKeyValuePairs(query["require"], '~'));
        Assert.Equal(("Code", "QQ=="), (pair.Key, pair.Value));
    }
}
