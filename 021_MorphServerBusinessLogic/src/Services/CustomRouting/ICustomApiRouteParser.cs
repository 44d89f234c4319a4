/*
 * Declares parsing of a URL path into a route parse result.
 */
using Morph.Server.BusinessLogic.Services.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer;


namespace Morph.Server.BusinessLogic.Services.CustomRouting
{
    public interface ICustomApiRouteParser
    {
        /// <summary>
        /// The forbidTrailingSlash flag defaults to false.
        /// </summary>
        CustomRouteParseResult Parse(string urlPath, bool forbidTrailingSlash = false);
    }
}
