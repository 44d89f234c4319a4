/*
 * Reads an HTTP response as text and handles it as XML. A success status yields the parsed body,
 * or null when the body is empty; any other status is thrown as an exception. An error body that
 * parses as a Tableau error document becomes TableauServerRestApiException, and anything else
 * becomes TableauServerRequestException built from the response.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Tableau.RestApi.DTO;
using Morph.DataDrivers.Tableau.RestApi.Exceptions;

namespace Morph.DataDrivers.Tableau.RestApi;

public class StringResponseHandler : IResponseHandler<XDocument>
{
    public StringResponseHandler()
    {
    }

    private static readonly StringResponseHandler _instance = new StringResponseHandler();
    public static StringResponseHandler Instance => _instance;

    private static async Task<XDocument> ReParseResponse(HttpResponseMessage response)
    {
        string content = await response.Content.ReadAsStringAsync();
        // XDocument.Parse throws when a non-empty body is not well-formed XML.
        return string.IsNullOrEmpty(content) ? null : XDocument.Parse(content);
    }

    private static async Task<Exception> CollectResponseError(HttpResponseMessage response)
    {
        string content = await response.Content.ReadAsStringAsync();
        if (!string.IsNullOrEmpty(content) && XmlUtil.TryParse(content, out var document) &&
            Error.TryParse(document, out var error))
        {
            return new TableauServerRestApiException(error);
        }

        return new TableauServerRequestException(response);
    }

    public async Task<XDocument> HandleResponse(OptionallyDisposable<HttpResponseMessage> responseContainer)
    {
        var response = responseContainer.Value;
        if (response.IsSuccessStatusCode)
        {
            return await ReParseResponse(response);
        }

        throw await CollectResponseError(response);
    }
}
