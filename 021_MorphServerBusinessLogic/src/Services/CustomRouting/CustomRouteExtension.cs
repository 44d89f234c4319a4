/*
 * Matches a request path against a parsed custom route and maps each captured segment back to its
 * template parameter name. The route regex names its groups parameter_1, parameter_2 and so on,
 * and ParametersMap turns those names back into the names in braces.
 */
using System.Text.RegularExpressions;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.BusinessLogic.Services.CustomRouting;

public static class CustomRouteExtension
{
    public static bool TryMatch(this CustomRoute customRoute, string inputText,
        out CustomRouteMatchedParameters? customRouteParameters)
    {
        if (inputText == null)
        {
            throw new ArgumentNullException(nameof(inputText));
        }

        Match match = customRoute.RouteRegex.Match(inputText);

        if (match.Success)
        {
            var parameters = new List<ApiHandlerBoundParameter>();

            foreach (var grpObj in match.Groups)
            {
                // Skips the whole-match group and any unnamed group. For example, "api/{id}" maps
                // parameter_1 to "id", so the input "api/42" binds id=42.
                if (grpObj is not Match && grpObj is Group g && g.Success &&
                    customRoute.ParametersMap.TryGetValue(g.Name, out string? paramValue))
                {
                    parameters.Add(new ApiHandlerBoundParameter(
                        ParameterName: paramValue,
                        ParameterValue: g.Value,
                        ParameterBindingSource: ParameterBindingSource.UrlPathSegmentParameter));
                }
            }

            customRouteParameters = new CustomRouteMatchedParameters(parameters);
            return true;
        }
        else
        {
            customRouteParameters = null;
            return false;
        }
    }
}
