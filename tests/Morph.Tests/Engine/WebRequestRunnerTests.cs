using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Parameters;
using Morph.Engine;
using Morph.FSContracts;
using Xunit;
using WebRequest = Morph.Engine.WebRequest;

namespace Morph.Tests.Engine;

// The web request runner as the dispatch calls it (Morph.Engine.WebRequest.Execute), against a server on 127.0.0.1.
public class WebRequestRunnerTests
{
    private static EvaluationContext Place(ActionBase action)
    {
        var project = new Project();
        var table = new Table("T");
        project.StartModule.Groups[0].Tables.Add(table);
        table.Actions.Add(action);
        action.FirstInput = new ActionMetaDataset(null)
        {
            Dataset = new Dataset(new[] { new Field("Id", new UncompressedColumn(new[] { Cell.NewNumber(7m) })) }),
        };
        var config = new RunSessionConfig(new DataConnectorCollection(), null, null, null, null, null);
        return new EvaluationContext(new Model(project.StartModule), config, CancellationToken.None, null, "test");
    }

    private static WebRequestAction NewAction(string baseUrl)
    {
        var action = new WebRequestAction { Method = WebRequestMethod.Post, BodyType = WebRequestBodyType.Json };
        action.WebLocationDefinition.Type = WebLocationType.BaseUrl;
        action.WebLocationDefinition.BaseUrl = new TypifiedText(baseUrl + "/api", TypifiedTextType.Text);
        action.Path = new TypifiedText("items", TypifiedTextType.Text);
        action.Json.Add(new TypifiedTextPair { Item1 = new TypifiedText("n", TypifiedTextType.Text), Item2 = new TypifiedText("2", TypifiedTextType.Text) });
        return action;
    }

    [Fact]
    public async Task Web_request_posts_its_json_body_and_returns_the_reply_after_the_input_columns()
    {
        var (listener, baseUrl) = ConnectorRunnerTests.Listen();
        using var _ = listener;
        var served = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            var seen = (context.Request.HttpMethod, context.Request.RawUrl, await new StreamReader(context.Request.InputStream).ReadToEndAsync());
            await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes("{\"ok\":1}"));
            context.Response.Close();
            return seen;
        });
        var action = NewAction(baseUrl);
        action.KeepColumnsFromInputDataset = true;

        var result = await WebRequest.Execute(Place(action), action);

        var (method, url, body) = await served;
        Assert.Equal(("POST", "/api/items"), (method, url));
        Assert.Equal("{\"n\":2}", body.Replace(" ", "").Replace("\r", "").Replace("\n", ""));
        Assert.Equal("Id", result.Fields[0].Name);
        Assert.Equal(Cell.NewNumber(7m), result.Fields[0][0]);
        Assert.Contains(result.Fields.Skip(1), f => f[0].Equals(Cell.NewText("{\"ok\":1}")));
    }

    [Fact]
    public async Task Web_request_posts_its_form_body_url_encoded()
    {
        var (listener, baseUrl) = ConnectorRunnerTests.Listen();
        using var _ = listener;
        var served = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            var seen = (context.Request.ContentType, await new StreamReader(context.Request.InputStream).ReadToEndAsync());
            context.Response.Close();
            return seen;
        });
        var action = NewAction(baseUrl);
        action.BodyType = WebRequestBodyType.Form;
        action.Form.Add(new TypifiedTextPair { Item1 = new TypifiedText("a b", TypifiedTextType.Text), Item2 = new TypifiedText("x&y=\u00fc", TypifiedTextType.Text) });
        action.Form.Add(new TypifiedTextPair { Item1 = new TypifiedText("n", TypifiedTextType.Text), Item2 = new TypifiedText("2", TypifiedTextType.Text) });

        await WebRequest.Execute(Place(action), action);

        Assert.Equal(("application/x-www-form-urlencoded", "a%20b=x%26y%3D%C3%BC&n=2"), await served);
    }

    [Fact]
    public async Task Web_request_in_ignore_mode_fails_on_an_http_error()
    {
        var (listener, baseUrl) = ConnectorRunnerTests.Listen();
        using var _ = listener;
        var served = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            context.Response.StatusCode = 500;
            context.Response.Close();
        });
        var action = NewAction(baseUrl);
        action.ResponseMode = WebResponseMode.Ignore;

        await Assert.ThrowsAnyAsync<System.Exception>(() => WebRequest.Execute(Place(action), action));
        await served;
    }

    [Fact]
    public async Task Iterate_web_request_sends_one_request_per_row_with_the_path_from_a_column()
    {
        var (listener, baseUrl) = ConnectorRunnerTests.Listen();
        using var _ = listener;
        var served = Task.Run(async () =>
        {
            for (var i = 0; i < 2; i++)
            {
                var context = await listener.GetContextAsync();
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(context.Request.RawUrl));
                context.Response.Close();
            }
        });
        var action = new IterateWebRequestAction { Method = WebRequestMethod.Get };
        action.WebLocationDefinition.Type = WebLocationType.BaseUrl;
        action.WebLocationDefinition.BaseUrl = new TypifiedText(baseUrl + "/api", TypifiedTextType.Text);
        action.Path = new TypifiedText("Name", TypifiedTextType.Column);
        var context = Place(action);
        action.FirstInput = new ActionMetaDataset(null)
        {
            Dataset = new Dataset(new[] { new Field("Name", new UncompressedColumn(new[] { Cell.NewText("a"), Cell.NewText("b") })) }),
        };

        var result = await WebRequest.Execute(context, action);

        await served;
        var body = result.Fields.Single(f => f[0].Equals(Cell.NewText("/api/a")));
        Assert.Equal(Cell.NewText("/api/b"), body[1]);
    }

    [Fact]
    public async Task Iterate_web_request_saves_the_replies_in_the_folder_a_parameter_names()
    {
        var folder = Path.Combine(Path.GetTempPath(), "morph-iter-" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        try
        {
            var (listener, baseUrl) = ConnectorRunnerTests.Listen();
            using var _ = listener;
            var served = Task.Run(async () =>
            {
                var context = await listener.GetContextAsync();
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes("saved"));
                context.Response.Close();
            });
            var action = new IterateWebRequestAction { Method = WebRequestMethod.Get, ResponseMode = WebResponseMode.SaveToFile };
            action.WebLocationDefinition.Type = WebLocationType.BaseUrl;
            action.WebLocationDefinition.BaseUrl = new TypifiedText(baseUrl + "/api", TypifiedTextType.Text);
            action.Path = new TypifiedText("items", TypifiedTextType.Text);
            action.ResponseFolderPath = new TypifiedPath(true) { Value = "Target", Type = TypifiedPathType.Parameter };
            var context = Place(action);
            action.Project.StartModule.Parameters.Add(new TextParameter("Target", folder));
            Parameters.Evaluate(context.Model);

            await WebRequest.Execute(context, action);

            await served;
            Assert.Equal("saved", File.ReadAllText(Assert.Single(Directory.GetFiles(folder))));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }
}
