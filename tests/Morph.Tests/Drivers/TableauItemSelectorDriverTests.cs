using System.Net;
using System.Text;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Tableau.ItemSelector;
using Xunit;

namespace Morph.Tests.Drivers;

public class TableauItemSelectorDriverTests
{
    private const string Ns = "http://tableau.com/api";

    /// <summary>
    /// A Tableau Server on 127.0.0.1: serverinfo, sign-in, two pages of projects and the workbooks; the
    /// requests seen are logged as "path?query".
    /// </summary>
    private static (string host, List<string> log, Task served) Serve(HttpListener listener, string host, int requests)
    {
        var log = new List<string>();
        var served = Task.Run(async () =>
        {
            for (var i = 0; i < requests; i++)
            {
                var context = await listener.GetContextAsync();
                var url = context.Request.Url!;
                log.Add(url.AbsolutePath + url.Query);
                var body = url.AbsolutePath switch
                {
                    "/api/2.4/serverinfo" => "<serverInfo><productVersion build=\"1\">2023.1.0</productVersion><restApiVersion>3.19</restApiVersion></serverInfo>",
                    "/api/3.19/auth/signin" => "<credentials token=\"t1\"><site id=\"site-9\" contentUrl=\"sales\"/><user id=\"u-1\"/></credentials>",
                    "/api/3.19/sites/site-9/projects" when url.Query == "" =>
                        "<pagination pageNumber=\"1\" pageSize=\"2\" totalAvailable=\"3\"/><projects><project id=\"p1\" name=\"Sales, EU\"/><project id=\"p2\" name=\"Archive\" parentProjectId=\"p1\"/></projects>",
                    "/api/3.19/sites/site-9/projects" =>
                        "<pagination pageNumber=\"2\" pageSize=\"2\" totalAvailable=\"3\"/><projects><project id=\"p3\" name=\"Ops\"/></projects>",
                    _ => "<pagination pageNumber=\"1\" pageSize=\"100\" totalAvailable=\"2\"/><workbooks>" +
                         "<workbook id=\"w1\" name=\"Q1\"><project id=\"p1\" name=\"Sales, EU\"/></workbook>" +
                         "<workbook id=\"w2\" name=\"Q2\"><project id=\"p3\" name=\"Ops\"/></workbook></workbooks>",
                };
                var bytes = Encoding.UTF8.GetBytes($"<tsResponse xmlns=\"{Ns}\">{body}</tsResponse>");
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        });
        return (host, log, served);
    }

    /// <summary>
    /// The tree shows the top-level projects of all pages; a project shows its sub-projects, then its own
    /// workbooks. A project name with a reserved filter character lists the site's workbooks unfiltered,
    /// and the workbooks are matched to the project by id.
    /// </summary>
    [Fact]
    public async Task Project_tree_comes_from_all_project_pages_and_the_projects_workbooks()
    {
        var (listener, baseUrl) = Morph.Tests.Engine.ConnectorRunnerTests.Listen();
        using var server = listener;
        var (host, log, served) = Serve(listener, baseUrl, 5);
        var connector = new TableauDataConnector { Host = host, Account = "ann", Password = "pw", SiteID = "sales" };

        var driver = await TableauItemSelectorDriver.CreateAsync(connector, CancellationToken.None);
        var top = await driver.GetTreeItemsAsync(null, CancellationToken.None);
        var sales = await driver.GetTreeItemsAsync(top[0], CancellationToken.None);

        await served;
        Assert.Equal(new[] { "Sales, EU", "Ops" }, top.Select(i => i.DisplayName));
        Assert.Equal(new[] { "p2", "w1" }, sales.Select(i => i.Id));
        Assert.IsType<TableauItemSelectorDriver.WorkbookItem>(sales[1]);
        Assert.Equal(new[] { "/api/3.19/sites/site-9/projects", "/api/3.19/sites/site-9/projects?pageNumber=2", "/api/3.19/sites/site-9/workbooks" }, log.Skip(2));
    }

    /// <summary>
    /// A saved view whose project is not among the site's projects (made after they were listed) has no path
    /// in the tree: the path is empty rather than a failure.
    /// </summary>
    [Fact]
    public async Task Path_to_a_view_whose_project_is_not_listed_is_empty()
    {
        var (listener, baseUrl) = Morph.Tests.Engine.ConnectorRunnerTests.Listen();
        using var server = listener;
        var (host, _, served) = Serve(listener, baseUrl, 4);
        var connector = new TableauDataConnector { Host = host, Account = "ann", Password = "pw", SiteID = "sales" };
        var saved = new Morph.CSContracts.Catalog.Results.TableauAssetResult
            { ProjectId = "p9", ProjectName = "New", WorkbookId = "w9", WorkbookName = "Q3", ViewId = "v9", ViewName = "Totals" };

        var driver = await TableauItemSelectorDriver.CreateAsync(connector, CancellationToken.None);
        var path = await driver.GetPathToViewAsync(new TableauViewSelectorCurrentState(saved), CancellationToken.None);

        await served;
        Assert.Empty(path);
    }
}
