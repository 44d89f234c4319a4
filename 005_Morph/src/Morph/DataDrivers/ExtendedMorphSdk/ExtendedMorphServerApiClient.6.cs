/*
 * Fetches the analysis view for a dataset path in a space through the REST adapter within an
 * authenticated session, then parses the XML reply into an AnalysisView and returns it as an F# Ok
 * or Error result.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts.Analysis;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Model;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Morph.DataDrivers.ExtendedMorphSdk
{
    public sealed partial class ExtendedMorphServerApiClient : MorphServerApiClient, IExtendedMorphServerApiClient
    {
        public Task<FSharpResult<AnalysisView, Exception>> GetScenarioByName
            (string spaceName,
             string dsetPath,
             CancellationToken cancellationToken)
        {
            var ctx = this;

            // The lambda gets its session and token from runAuthenticated and passes both on to
            // the request.
            return ctx.runAuthenticated(async (ApiSession session, CancellationToken token) =>
            {
                var requestResult = await restAdapter
                    .RequestAnalysisViewAsync(session, spaceName, protectionOtpToken, dsetPath, token);

                // A failed request returns its error as is, and parsing is skipped.
                if (!requestResult.IsSucceed)
                    return FSharpResult<AnalysisView, Exception>.NewError(requestResult.Error);

                var unmarshaledResult = new AnalysisView();
                // Malformed XML makes XElement.Parse throw rather than yield an Error result.
                unmarshaledResult.Read(XElement.Parse(requestResult.Data.Value), false);

                return FSharpResult<AnalysisView, Exception>
                    .NewOk(unmarshaledResult);
            }, cancellationToken);
        }
    }
}
