using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Razor.TagHelpers;

namespace Morph.Server.WebConsole.TagHelpers
{
    /// <summary>
    /// Applies only to link tags carrying render-only-if-fileexists and drops the tag when its href
    /// is not found under the web root.
    /// </summary>
    [HtmlTargetElement("link", Attributes = "render-only-if-fileexists")]
    public class RenderIfExistsTagHelper:TagHelper
    {
        private IWebHostEnvironment _hostingEnvironment;

        [HtmlAttributeName("render-only-if-fileexists")]
        public bool? RenderOnlyIfFileExists { get; set; }

        [HtmlAttributeName("href")]
        public string Href { get; set; }

        public RenderIfExistsTagHelper(IWebHostEnvironment hostingEnvironment)
        {
            _hostingEnvironment = hostingEnvironment;
        }

        public override void Process(TagHelperContext context, TagHelperOutput output)
        {
            output.Attributes.RemoveAll("render-if-fileexists");
            // An absent or false attribute leaves the tag untouched.
            if (RenderOnlyIfFileExists.HasValue)
            {
                if (RenderOnlyIfFileExists.Value)
                {
                    var path = this.Href;
                    // The href is resolved by the web root file provider, so only files under
                    // wwwroot count.
                    if (!_hostingEnvironment.WebRootFileProvider.GetFileInfo(path).Exists)
                    {
                        output.SuppressOutput();
                    }
                }
            }
        }
    }
}
