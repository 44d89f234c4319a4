/*
 * Signs in to Tableau Online with an account and password through a fixed chain of HTTP steps,
 * then splits the final address into a zone and a site id. ResolveAsync builds one HttpClient and
 * calls the steps in order: a GET that yields a redirect address, a form POST of the credentials,
 * reading a returned form's action and inputs, and posting those inputs back. Each step uses the
 * address produced by the step before, and all steps share one cookie container. Cancellation,
 * unreachable-host and bad-credential exceptions pass through unchanged, and any other failure is
 * wrapped in a general exception.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;


namespace Morph.CSContracts.DataConnectors;


/// <summary>
/// Utility class to resolve the full URI to a  Tableau Online data object
/// </summary>
public static class TableauOnlineResolver
{
    /// <summary>
    /// This method takes a TableauOnline credentials and resolves a new URI to the data using the provided credentials
    /// </summary>
    public static async Task<ParsedData> ResolveAsync(Credentials credentials, CancellationToken cancellationToken)
    {
        // The three rethrowing catches keep those exception types visible to callers; every other
        // failure, including the one thrown for an unmatched final address, becomes a general
        // exception with the original as its inner exception.
        try
        {
            // The client uses this one container for every request, so cookies set by earlier
            // responses are sent with the later login and post-back requests.
            var cookieContainer = new System.Net.CookieContainer();
            // Redirects are followed automatically, which is why IntermediatePostBackAsync can
            // read the final address from the response's request message.
            using var httpClientHandler = new HttpClientHandler { CookieContainer = cookieContainer, AllowAutoRedirect = true };
            // The trailing slash makes the relative path "auth/azure" get appended to the host
            // rather than replacing a path segment.
            using var httpClient = new HttpClient(httpClientHandler) { BaseAddress = new Uri($"{TableauOnlineDataConnector.Protocol}://{TableauOnlineDataConnector.HostBase}/") };
            httpClient.DefaultRequestHeaders.Add("User-Agent", "Microsoft.PowerBI.DataConnectivity.Tableau");

            var uri1 = await IntermediateRedirectAsync(httpClient, cancellationToken);
            var loginDocument = await IntermediateLoginAsync(httpClient, uri1, credentials, cancellationToken);
            var (uri3, payload) = ParseturnPayload(loginDocument);
            var uri4 = await IntermediatePostBackAsync(httpClient, uri3, payload, cancellationToken);

            if(TryExtractResult(uri4, out var parsedData) == false) throw new Exception("Good login, but cannot extract results");

            return parsedData;
        }
        catch (OperationCanceledException)
        {
            // A bare throw rethrows the exception with its original stack trace.
            throw;
        }
        catch (TableauOnlineCantBeReachedException)
        {
            throw;
        }
        catch (InvalidCredentialsException)
        {
            throw;
        }
        catch (Exception ex)
        {
            throw new Exception("Cannot resolve TableauOnline URI to the supplied credentials, see inner exception for details", ex);
        }
    }

    // Transform the given URI into something that can log in
    private static async Task<Uri> IntermediateRedirectAsync(HttpClient httpClient, CancellationToken cancellationToken)
    {
        // Make the initial request (which come back at a redirect we can use to log in)
        HttpResponseMessage result;
        try
        {
            // The address is relative to the client's BaseAddress, the Tableau Online host. Only
            // HttpRequestException is reported as unreachable.
            result = await httpClient.GetAsync("auth/azure", cancellationToken);
        }
        catch (HttpRequestException ex)
        {
            throw new TableauOnlineCantBeReachedException(ex);
        }

        // The response is disposed once its body has been read, on both the success path and the
        // failure path.
        using (result)
        {
            // A non-success status throws here, outside the try above, so it is not reported as
            // unreachable but is wrapped by ResolveAsync's general catch.
            result.EnsureSuccessStatusCode();

            // Extract the back-bact redirect, and use that as the login URI
            var xamlBody = await result.Content.ReadAsStringAsync();
            var xamlResult = new Regex("<redirect URI=\"(.*)\"/>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            var matchResult = xamlResult.Match(xamlBody);
            // The captured value must be an absolute URI; a relative one is treated the same as no
            // match.
            if (matchResult.Success && Uri.TryCreate(matchResult.Groups[1].Value, UriKind.Absolute, out var uri))
                return uri;
            throw new Exception("Cannot extract the redirect URI");
        }
    }

    /// <summary>
    /// Posts the account and password as a form to the redirect address and parses the response
    /// body as an XML document for ParseturnPayload.
    /// </summary>
    private static async Task<XmlDocument> IntermediateLoginAsync(HttpClient httpClient, Uri uri, Credentials credentials, CancellationToken cancellationToken)
    {
        // Time to log in
        var parameters = new Dictionary<string, string> { { "username", credentials.Account }, { "password", credentials.Password } };

        using var httpPostRequest = new HttpRequestMessage(HttpMethod.Post, uri);
        httpPostRequest.Content = new FormUrlEncodedContent(parameters);

        using var loginPostResponse = await httpClient.SendAsync(httpPostRequest, cancellationToken);
        // The 401 check comes before EnsureSuccessStatusCode so that a rejected login surfaces as
        // InvalidCredentialsException rather than a wrapped HttpRequestException.
        if (loginPostResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized) throw new InvalidCredentialsException();
        loginPostResponse.EnsureSuccessStatusCode();

        using var stream = await loginPostResponse.Content.ReadAsStreamAsync();
        // With namespace processing off, prefixed names load without declarations, and a null
        // resolver keeps external resources from being fetched. A body that is not well-formed XML
        // makes Load throw.
        using var xmlStreamAsTextReader = new System.Xml.XmlTextReader(stream) { Namespaces = false, XmlResolver = null };
        var doc = new XmlDocument();
        doc.Load(xmlStreamAsTextReader);
        return doc;
    }

    /// <summary>
    /// Reads the action address and input fields of the form under html/head/noscript; these become
    /// the target and body of the post-back.
    /// </summary>
    private static (Uri Uri, Dictionary<string, string> Payload) ParseturnPayload(XmlDocument doc)
    {
        // Both paths start at the document root and XPath name matching is case-sensitive, so the
        // root element must be exactly html.
        var xpath1 = "/html/head/noscript/form/@action";
        var xpath2 = "/html/head/noscript/form/input";

        var actionAttribute = doc.DocumentElement.SelectSingleNode(xpath1);
        var inputNodes = doc.DocumentElement.SelectNodes(xpath2);

        // A missing action attribute or a non-absolute value stops the chain here.
        if (actionAttribute == null || Uri.TryCreate(actionAttribute.Value, UriKind.Absolute, out var actionUri) == false) throw new Exception("cannot find the turnon URI");

        // Collect input
        var result = new Dictionary<string, string>();
        // SelectNodes returns an empty list when nothing matches, so a form without inputs gives
        // an empty payload.
        for (var i = 0; i < inputNodes.Count; i++)
        {
            var input = inputNodes[i];
            // Inputs without a name attribute are skipped. A repeated name makes Dictionary.Add
            // throw.
            if (input.Attributes["name"] != null) result.Add(input.Attributes["name"].Value, input.Attributes["value"].Value);
        }

        return (actionUri, result);
    }

    /// <summary>
    /// Posts the collected form fields to the form's action address and returns the address that
    /// the final response came from.
    /// </summary>
    private static async Task<Uri> IntermediatePostBackAsync(HttpClient httpClient, Uri uri, Dictionary<string, string> formFields, CancellationToken cancellationToken)
    {
        using var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uri) { Content = new FormUrlEncodedContent(formFields), };
        using var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage, cancellationToken);
        if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized) throw new InvalidCredentialsException();
        httpResponseMessage.EnsureSuccessStatusCode();
        // Because redirects are followed, this is the address after the last redirect, and
        // TryExtractResult parses it.
        return httpResponseMessage.RequestMessage.RequestUri;
    }

    private static bool TryExtractResult(Uri uri, out ParsedData resultObject)
    {
        if (uri == null) throw new ArgumentNullException(nameof(uri));

        var s = uri.ToString();
        var xamlResult = new Regex(@".+TSC_BOOTSTRAP_REF.+r:(?<zone>[^:]+):.+t:(?<siteId>[^/]+)/", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        var matchResult = xamlResult.Match(s);
        if (matchResult.Success == false)
        {
            // On failure the out value is null.
            resultObject = default;
            return false;
        }

        var zone = matchResult.Groups["zone"].Value;
        var siteId = matchResult.Groups["siteId"].Value;
        resultObject = new ParsedData(zone, siteId);
        return true;
    }

    /// <summary>
    /// When credentials are wrong.
    /// </summary>
    public sealed class InvalidCredentialsException : Exception
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public InvalidCredentialsException() : base("Cannot login to Tableau Online with the provided credentials")
        {
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public InvalidCredentialsException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// When TableauOnline cannot be reached.
    /// </summary>
    public sealed class TableauOnlineCantBeReachedException : Exception
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public TableauOnlineCantBeReachedException(Exception innerException) : base("TableauOnline cannot be reached at this time, see inner exception for more details", innerException)
        {
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public TableauOnlineCantBeReachedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// User credentials to a TableauOnline site
    /// </summary>
    public sealed class Credentials
    {
        private readonly string _account;
        private readonly string _password;

        /// <summary>
        /// Constructor.
        /// </summary>
        public Credentials(string account, string password)
        {
            // Both values must contain a non-whitespace character, so the login form is never
            // posted with blank fields.
            if (string.IsNullOrWhiteSpace(account)) throw new ArgumentException("must not be null or whitespace", nameof(account));
            if (string.IsNullOrWhiteSpace(password)) throw new ArgumentException("must not be null or whitespace", nameof(password));

            _account = account;
            _password = password;
        }

        /// <summary>
        /// Account
        /// </summary>
        public string Account => _account;

        /// <summary>
        /// Password
        /// </summary>
        public string Password => _password;

    }

    /// <summary>
    /// The useful bit a parsing of a resolved Tableau Online URL into its constituent parts
    /// </summary>
    public sealed class ParsedData
    {
        private readonly string _zone;
        private readonly string _siteId;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ParsedData(string zone, string siteId)
        {
            // There is no validation; when built by TryExtractResult both values are non-empty,
            // because the regex groups need at least one character.
            _zone = zone;
            _siteId = siteId;
        }

        /// <summary>
        /// The cluster/pod/zone
        /// </summary>
        public string Zone => _zone;

        /// <summary>
        /// The site ID
        /// </summary>
        public string SiteId => _siteId;

    }
}
