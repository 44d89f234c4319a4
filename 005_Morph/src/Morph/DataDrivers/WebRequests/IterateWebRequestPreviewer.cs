/*
 * Previews an iterate-web-request action by building its request sequence and using only the first
 * request, which comes from the first dataset row. One method formats that request without sending
 * it, and the other sends it and formats the response, both through base-class helpers. The
 * connector is rebuilt from the action and the optional stored connector on each call, and a
 * dataset with no rows makes both methods throw.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.WebRequests
{
    public sealed class IterateWebRequestPreviewer : WebRequestPreviewerBase<string>
    {
        private readonly IterateWebRequestAction _action;

        public IterateWebRequestPreviewer(IterateWebRequestAction action, Microsoft.FSharp.Core.FSharpOption<WebLocationDataConnector> webLocationDataConnector, CSContracts.Project project) :
            base(webLocationDataConnector, project)
        {
            // A null action is rejected here, so the preview methods never build a sequence from
            // null.
            _action = action ?? throw new ArgumentNullException(nameof(action));
        }

        public override async Task<(string, Warning[])> PreviewRequestAsync(CancellationToken cancellationToken)
        {
            // Because the sequence is lazy, FirstOrDefault builds only row 0's request; it returns
            // null only when the dataset has no rows.
            var firstWebRequest = IterateWebRequestBuilder.BuildSequence(_action, this.Project).FirstOrDefault();
            if (firstWebRequest is null)
                throw new Exception(Resources.cantFindNextRequestForPreview);

            // A fresh validation context is created on each call, so nothing carries over between
            // previews.
            var context = new WebRequestValidationContext();
            var webLocationDataConnector = WebLocationDataConnectorHelper.BuildFrom(_action, this._webLocationDataConnector);

            var result = await FormatRequestAsync(
                webLocationDataConnector,
                firstWebRequest,
                context,
                cancellationToken);
            return result;
        }

        public override async Task<(string, Warning[])> SendRequestAndFormatResponseAsync(CancellationToken cancellationToken)
        {
            var firstWebRequest = IterateWebRequestBuilder.BuildSequence(_action, this.Project).FirstOrDefault();
            if (firstWebRequest is null)
                throw new Exception(Resources.cantFindNextRequestForPreview);

            var webLocationDataConnector = WebLocationDataConnectorHelper.BuildFrom(_action, this._webLocationDataConnector);

            // Unlike PreviewRequestAsync, this sends the first request and returns the formatted
            // response.
            var result = await RunRequestForPreviewAsync(firstWebRequest, webLocationDataConnector, cancellationToken);

            return result;
        }
    }
}
