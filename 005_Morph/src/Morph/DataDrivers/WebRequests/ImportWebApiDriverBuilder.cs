/*
 * Creates an ImportWebApiDriver for a connector. It builds the HttpClient with the given cookie
 * container or a new one, and it turns on dense JSON parsing only when the parsing mode is Dense.
 * A null connector throws before any client is created.
 */
using Morph.CSContracts.DataConnectors;
using System.Net;
using Morph.CSContracts;

namespace Morph.DataDrivers.WebRequests
{
    public static class ImportWebApiDriverBuilder
    {
        public static ImportWebApiDriver Build(WebLocationDataConnector dataConnector, JsonParsingMode jsonParsingMode, WebRequestValidationContext webRequestValidationContext, CookieContainer? cookieContainer = null)
        {
            if (dataConnector == null)
            {
                throw new ArgumentNullException(nameof(dataConnector));
            }
            HttpClient client = WebRequestHttpClientBuilder.BuildHttpClient(dataConnector, cookieContainer ?? new CookieContainer(), webRequestValidationContext, 1);
            bool denseSerialize = jsonParsingMode == JsonParsingMode.Dense;
            return new ImportWebApiDriver(client, dataConnector, denseSerialize);
        }
    }
}
