using System.Xml.Linq;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters
{
    public abstract partial class BaseErrorResponseXmlFormatter
    {
        /// <summary>
        /// Renders the built Error root as the response body, with an XML content type in UTF-8
        /// as the JSON formatters give theirs.
        /// </summary>
        protected FSharpOption<RenderedErrorResponse> Finalize(XElement root)
        {
            return FSharpOption<RenderedErrorResponse>.Some(new RenderedErrorResponse(root.ToString(), "application/xml; charset=utf-8"));
        }
    }
}
