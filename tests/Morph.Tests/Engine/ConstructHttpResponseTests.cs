using System.Linq;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Engine;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Engine;

/// <summary>
/// The Construct HTTP response runner, called as the dispatch calls it.
/// </summary>
public class ConstructHttpResponseTests
{
    [Fact]
    public void File_download_gives_the_type_from_the_extension_and_the_encoded_name()
    {
        var action = new ConstructHttpResponseAction { ResponseType = HttpResponseType.FileDownload };
        var download = action.ResponseFileDownload;
        download.ServerFilePath = new TypifiedText("out/report.csv", TypifiedTextType.Text);
        download.UseDownloadName = true;
        download.DownloadName = new TypifiedText("Größe \"1\".csv", TypifiedTextType.Text);
        download.WebBrowserOption = HttpResponseFileDownloadWebBrowserOption.ShowInWebBrowser;

        var fields = Run(action);

        string Value(string name) => fields.Single(f => f.Name == name)[0].Content;
        Assert.Equal("text/csv", Value("Content-Type"));
        Assert.Equal("Inline; filename=\"Gre 1.csv\"; filename*=UTF-8''Gr%C3%B6%C3%9Fe%20%221%22.csv", Value("Content-Disposition"));
        Assert.Equal("out/report.csv", Value("BodyContents"));
    }

    [Fact]
    public void A_file_download_left_at_its_default_browser_option_is_sent_as_an_attachment()
    {
        var action = new ConstructHttpResponseAction { ResponseType = HttpResponseType.FileDownload };
        action.ResponseFileDownload.ServerFilePath = new TypifiedText("out/report.csv", TypifiedTextType.Text);

        var fields = Run(action);

        Assert.StartsWith("Attachment;", fields.Single(f => f.Name == "Content-Disposition")[0].Content);
    }

    // The action in a table of a project, with one input row, run as the dispatch runs it.
    private static Field[] Run(ConstructHttpResponseAction action)
    {
        var project = new Project();
        var table = new Table("T");
        project.StartModule.Groups[0].Tables.Add(table);
        table.Actions.Add(action);
        action.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(new[] { new Field("K", new UncompressedColumn(new[] { Cell.NewText("x") })) }) };
        var context = new EvaluationContext(new Model(project.StartModule), null, CancellationToken.None, null, "test");
        return ConstructHttpResponse.BuildResponse(context, action).Fields;
    }
}
