using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.FSContracts;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.WebRequests;

public static class WebLocationConnectionCheck
{
    /// <summary>
    /// Checks the connection by sending an empty GET request to the WebLocation URL.
    /// Throws an exception if the request cannot be executed.
    /// </summary>
    public static async Task CheckConnection(WebLocationDataConnector webLocationDataConnector,
        string testUrlSegment,
        CancellationToken cancellationToken)
    {
        if (webLocationDataConnector == null)
        {
            throw new ArgumentNullException(nameof(webLocationDataConnector));
        }
        if (testUrlSegment == null)
        {
            throw new ArgumentNullException(nameof(testUrlSegment));
        }

        // Checked before building the driver so a cancelled call does no work.
        cancellationToken.ThrowIfCancellationRequested();
        var webRequestValidationContext = new WebRequestValidationContext();
        using var webRequestDriver = WebRequestDriverBuilder.Build(webLocationDataConnector, webRequestValidationContext);

        var webRequest = new WebRequest
        {
            Path = testUrlSegment,
            HttpMethod = WebRequestMethod.Get,
            ResponseMode = new WebResponseModeSet.Ignore(),
            WebRequestBody = new WebRequestBody.Nothing()
        };
        // we don't care what the result is as long as there is a webresponse from the request
        await webRequestDriver.Execute(webRequest, webRequestValidationContext, cancellationToken);
    }
}
