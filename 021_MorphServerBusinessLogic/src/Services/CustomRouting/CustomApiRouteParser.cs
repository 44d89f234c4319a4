using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.CSContracts.Util;

namespace Morph.Server.BusinessLogic.Services.CustomRouting;

/// <summary>
/// Turns endpoint path templates such as "api/{id}" into a case-insensitive regex plus a map from
/// generated group names to the parameter names written by the user.
/// </summary>
public class CustomApiRouteParser : ICustomApiRouteParser
{
    /// <summary>
    /// Pieces of a named capture group. A parameter value matches one or more characters that are
    /// not '/', so a parameter never spans two path segments.
    /// </summary>
    private const string VariableTokenPatternStart = "(?<";
    private const string VariableTokenPatternEnd = ">[^\\/]+)";

    /// <summary>
    /// Compose a regex expression to find the desired custom endpoint
    /// </summary>
    private string ComposeLookupExpression(string urlPath, out IReadOnlyDictionary<string, string> substitute)
    {
        if (urlPath == null) throw new ArgumentNullException(nameof(urlPath));

        // trim '/' from the end
        urlPath = urlPath.TrimEnd('/');

        // Escaping runs before parameter replacement, so '{' becomes "\{" here. That is why
        // _parametersRegex looks for a backslash before the brace.
        urlPath = Regex.Escape(urlPath);

        // create a substitution dictionary of param_name: param_value
        var vars = new Dictionary<string, string>();

        // params regex groups
        int paramCounter = 1;

        // compose a regex string
        urlPath = _parametersRegex.Replace(urlPath, match =>
        {
            // Group names are generated instead of taken from the user's names, so any name that
            // passes validation gives a legal regex group name. Example: "a/{x}/{y}" gives
            // parameter_1 -> x and parameter_2 -> y.
            string varName = $"parameter_{paramCounter++}";

            string mappingValue = match.Groups[1].Value;
            // Reverses the escaping done earlier, so the map stores the parameter name exactly as
            // the user wrote it.
            mappingValue = Regex.Unescape(mappingValue);
            
            // Keys are always unique because of the counter. Repeated user names appear as
            // repeated values, which Parse reports as duplicates.
            vars[varName] = mappingValue;

            return VariableTokenPatternStart + varName + VariableTokenPatternEnd;
        });

        // a final regex matching expression
        string result = $"^{urlPath}(?:\\/)*$";
        
        // The trailing group "(?:\/)*" accepts any number of trailing slashes, matching the
        // earlier TrimEnd. Example: "a/{x}" becomes "^a/(?<parameter_1>[^\/]+)(?:\/)*$".
        substitute = new ReadOnlyDictionary<string, string>(vars);

        return result;
    }

    /// <summary>
    /// Parse url-template
    /// Supported syntax is 
    /// 'section1/section2/section3/\{param1\}/{param2}
    /// </summary>
    public CustomRouteParseResult Parse(string urlPath, bool forbidTrailingSlash = false)
    {
        // Null input is a caller error and throws. All other bad input comes back as an Error
        // result rather than an exception.
        if (urlPath == null) throw new ArgumentNullException(nameof(urlPath));

        // Any exception during validation or regex construction becomes an Error result, so
        // callers only ever need to inspect the result.
        try
        {
            if (urlPath.Length == 0)
            {
                // empty urlPath not allowed
                return CustomRouteParseResult.NewError(new CustomApiRouteParseException("URL path must be a non-empty string."));
            }

            // Limit is 4000 characters, counted on the raw template including parameter names.
            if (urlPath.Length > 4000)
            {
                // too long
                return CustomRouteParseResult.NewError(new CustomApiRouteParseException("URL length exceeded (more than 4000 chars)."));
            }


            // check if the URL is valid, doubles (ignore) route arguments
            string urlPathCleaned =
                _parametersCleanupRegex.Replace(urlPath, match =>
                {
                    // the parameter is not a part of the URL structure, ignore it
                    return "";
                });

            // Only the literal parts are checked against the character whitelist. Parameter names
            // were removed first, and they are checked separately below.
            if (!_urlValidCharactersRegex.IsMatch(urlPathCleaned))
            {
                // wrong non-parameter chars
                return CustomRouteParseResult.NewError(new CustomApiRouteParseException(
                    "URL path can contain letters (a-z, A-Z) and numbers (0-9). Also allowed: slash (/), hyphen (-), period (.), underscore (_), and curly braces ({}) characters."));
            }

            {
                // is valid - check if fits the additional requirements
                if (HasLeadingOrDoubledOrEndingSlash(urlPath, forbidTrailingSlash))
                {
                    // '/' in leading, doubled or ending position
                    return CustomRouteParseResult.NewError(new CustomApiRouteParseException(
                        "URL path cannot start or end with a slash (/) character or contain two or more consecutive slash characters. The server treats requests with or without a slash (/) at the end of the URL the same way."));
                }
            }

            {
                // detect consecutive params
                if (HasConsecutiveParameters(urlPath))
                {
                    // Without a separator, adjacent "[^/]+" groups can divide the text in more
                    // than one way, so which value each parameter gets would be ambiguous.
                    return CustomRouteParseResult.NewError(new CustomApiRouteParseException(
                        "An endpoint path cannot contain two consecutive parameters. They must be separated by a slash (/) or a literal string."));
                }

                // detect "." ".." consecutive path segments
                if (HasOnlyDotsInUrlSegments(urlPath))
                {
                    return CustomRouteParseResult.NewError(new CustomApiRouteParseException(
                        "An endpoint path segment cannot contain only a single dot (.) or two consecutive dots (..)."));
                }
            }

            // check: parameters are unique
            {
                // The route regex is built here before all checks finish, because the duplicate
                // and name checks need the parameter map it produces.
                string urlRegexExpression = ComposeLookupExpression(urlPath, out var vars);

                // Parameters are grouped by user name, not by the generated key. Case matters
                // here, so "{Id}" and "{id}" are not counted as duplicates.
                var duplicatedParams = vars.GroupBy(x => x.Value)
                    .Where(x => x.Count() >= 2) // more than 1
                    .ToArray();

                if (duplicatedParams.Length > 0)
                {
                    return CustomRouteParseResult.NewError(new CustomApiRouteParseException(
                        $"Duplicated parameters: {String.Join(",", duplicatedParams.Select(x => x.Key).Select(x => "{"+x+"}"))}."));
                }

                {
                    // check named params
                    var wrongFileChars = Path.GetInvalidFileNameChars().Where(c => !Char.IsControl(c)).ToArray();

                    // Parameter names must also be usable as file names, apart from control
                    // characters. '#' and '%' are rejected because they have meaning in URLs.
                    var wrongParams = vars
                        .Values
                        .Where(x => 
                            x.StartsWith(@"\") || 
                            x.IndexOfAny(wrongFileChars) != -1 || 
                            x.Contains("#") || x.Contains("%") || !ValidationUtil.IsValidParameterName(x))
                        .ToArray();
                    if (wrongParams.Length > 0)
                    {
                        return CustomRouteParseResult.NewError(new CustomApiRouteParseException(
                            $"Parameter names can't start with a backslash (\\) or contain a control or percentage (%), or sharp (#), or special ({new string(wrongFileChars)}) characters: {String.Join(",", wrongParams.Select(x=>"{"+x+"}"))}."));
                    }
                }


                {
                    // check named params
                    var wrongParams = vars
                        .Values
                        .Where(x => x.StartsWith(" ") || x.EndsWith(" "))
                        .ToArray();
                    if (wrongParams.Length > 0)
                    {
                        return CustomRouteParseResult.NewError(new CustomApiRouteParseException(
                            $"Parameter names can't start or end with a space ( ) character : {String.Join(",", wrongParams.Select(x=>"{"+x+"}"))}."));
                    }
                }

                // trim '/' from the end
                urlPath = urlPath.TrimEnd('/');

                // The stored path has trailing slashes trimmed, so it agrees with the lookup
                // regex, which also ignores trailing slashes.
                return CustomRouteParseResult.NewOk(new CustomRoute(
                    new Regex(urlRegexExpression, RegexOptions.Singleline | RegexOptions.IgnoreCase |
                                                  RegexOptions.Compiled),
                    urlPath,
                    vars));
            }
        }
        catch (Exception ex)
        {
            // Wraps the exception as the inner exception so its detail is kept in the reported
            // error.
            return CustomRouteParseResult.NewError(new CustomApiRouteParseException("Parse url exception: ", ex));
        }
    }

    /// <summary>
    /// When forbidTrailingSlash is false, trailing slashes are trimmed before the check, so "a/b/"
    /// passes but "a//b" and "/a" fail.
    /// </summary>
    private bool HasLeadingOrDoubledOrEndingSlash(string urlPath, bool forbidTrailingSlash)
    {
        string urlPathPrepared = urlPath;

        if (!forbidTrailingSlash)
        {
            // allow trailing '/' sign in the url
            urlPathPrepared = urlPath.TrimEnd('/');

            // Restores the original when trimming leaves nothing, for example "/" or "//". The
            // slash regex then still rejects it instead of seeing an empty string.
            if (urlPathPrepared.Length == 0) urlPathPrepared = urlPath;
        }


        return _noLeadingOrMultipleOrEndingSlashesRegex.IsMatch(urlPathPrepared);
    }

    private bool HasOnlyDotsInUrlSegments(string urlPath)
    {
        // Matches a segment that is exactly "." or "..", at the start, after a slash, or before a
        // slash or the end. "..valid" and "with.dots" do not match.
        return _dotsOnlyInPathSegmentRegex.IsMatch(urlPath);
    }
    
    private bool HasConsecutiveParameters(string urlPath)
    {
        // Matches the empty position between "}" and "{". The lookbehind needs a character before
        // the "}" that is not a brace.
        return _consecutiveParametersRegex.IsMatch(urlPath);
    }

    /// <summary>
    /// Composite parameter
    /// </summary>
    private static Regex _parametersRegex =
        new Regex(@"\\{([^}]+)}", RegexOptions.Singleline | RegexOptions.Compiled);


    /// <summary>
    /// individual parameter
    /// </summary>
    private static Regex _parametersCleanupRegex =
        new Regex(@"\{([^}]+)}", RegexOptions.Singleline | RegexOptions.Compiled);

    /// <summary>
    /// Adjacent parameters(parameters without separation)
    /// { "/api/parents/{year}{month}/{my_man}" }
    /// -- will match '}{'
    /// </summary>
    private static Regex _consecutiveParametersRegex = new Regex(@"(?<=[^{}]\})(.{0}?)(?=\{[^}{]+)",
        RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// non-grouped URL valid characters
    /// </summary>
    private static Regex _urlValidCharactersRegex =
        new Regex(@"^[a-zA-Z\-0-9/\._\}\{]{0,}$", RegexOptions.Singleline |
                                            RegexOptions.Compiled);

    /// <summary>
    /// Dots only in a path segment
    /// { "/api/parents/../very_bad" }
    /// -- will match stand-alone '..'
    ///
    /// However, a valid segments with dots is allowed:
    /// { "/api/parents/..valid" } { "/api/parents/valid_path/with.dots" }
    /// </summary>
    private static Regex _dotsOnlyInPathSegmentRegex = new Regex(@"(?:^|\/)(?=\.{1,2})(\.{1,2})?(?=\/|$)",
        RegexOptions.Singleline | RegexOptions.Compiled);

    /// <summary>
    /// RFC 3986: The URI scheme and establishes a hierarchy for segment-based and path-based name spaces.
    /// Within the component, a slash "/" character delimits path segment boundaries.
    /// However, a leading slash at the beginning of a URI path or as a terminal character in that path
    /// does not demarcate an initial empty segment or a terminal empty segment.
    /// "NOT /xxx/yyy";
    /// "NOT //xxx//yyy";
    /// "NOT /xxx/yyy/";
    /// </summary>
    private static Regex _noLeadingOrMultipleOrEndingSlashesRegex = new Regex(@"(^/)|(/{2,})|(/$)",
        RegexOptions.Singleline | RegexOptions.Compiled);
}
