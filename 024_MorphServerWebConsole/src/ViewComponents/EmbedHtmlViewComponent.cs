/*
 * Renders, as raw HTML, the contents of the first file that exists among the given paths under the
 * web root. Because the text is wrapped in HtmlString, it is written out without encoding. A null
 * or empty array, or a list where no file exists, renders empty content.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.ViewComponents;

namespace Morph.Server.WebConsole.ViewComponents;

public class EmbedHtmlViewComponent:ViewComponent
{
    private IWebHostEnvironment _hostingEnvironment;

    public EmbedHtmlViewComponent(IWebHostEnvironment hostingEnvironment)
    {
        _hostingEnvironment = hostingEnvironment;
    }

    public async Task<IViewComponentResult> InvokeAsync(string[] items)
    {
        if (items == null || items.Length == 0)
        {
            return new HtmlContentViewComponentResult(new HtmlString(string.Empty));
        }
        var provider = _hostingEnvironment.WebRootFileProvider;
        
        // The paths are tried in order, and the first existing file wins, so put the preferred
        // file first.
        foreach (var item in items)
        {
            var contents = provider.GetFileInfo(item);
            if(contents.Exists)
            {
                var path = contents.PhysicalPath;
                // Both the stream and the reader are disposed when the method returns from inside
                // the using blocks.
                using(Stream stream = contents.CreateReadStream()){
                using(var reader = new StreamReader(stream))
                {
                    return new HtmlContentViewComponentResult(new HtmlString(await reader.ReadToEndAsync()));
                }
                }
            }
        }
        return new HtmlContentViewComponentResult(new HtmlString(string.Empty));
    }
}
