/*
 * Lets a WebRequestAction be previewed through WebRequestPreviewerBase. Both operations rebuild
 * the WebRequest from the action, the project and the action's first input, and combine the action
 * with the optional connector through WebLocationDataConnectorHelper. PreviewRequestAsync then
 * formats the request without sending it, while SendRequestAndFormatResponseAsync passes it to the
 * base class to run and format the response.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.WebRequests
{
    public sealed class WebRequestPreviewer : WebRequestPreviewerBase<string>
    {
        /// <summary>
        /// Every call reads this action again, so each preview reflects its current state.
        /// </summary>
        private readonly WebRequestAction action;

        public WebRequestPreviewer(WebRequestAction action,
                                   FSharpOption<Morph.CSContracts.DataConnectors.WebLocationDataConnector> webLocationDataConnector,
                                   Morph.CSContracts.Project project) :
            base(webLocationDataConnector, project)
        {
            // A null action fails at construction instead of on the first preview.
            this.action = action ?? throw new ArgumentNullException(nameof(action));
        }

        /// <summary>
        /// Formats WebRequest 
        /// </summary>
        /// <returns>
        /// Warnings and request 
        /// </returns>
        public override async Task<(string, Warning[])> PreviewRequestAsync(CancellationToken cancellationToken)
        {
            // The action's first input, a ModelMetaDataset, passes as the MetaDataset as it is.
            var webRequest = WebRequestBuilder.Build(action,
                                                     Project,
                                                     action.FirstInput);

            // _webLocationDataConnector comes from the base class and may be None; the helper
            // builds the connector used for the URL and headers.
            var p = WebLocationDataConnectorHelper.BuildFrom(action, _webLocationDataConnector);

            // A new context for each call keeps the warnings of one preview out of the next.
            var validationContext = new WebRequestValidationContext();

            return await FormatRequestAsync(p,
                                            webRequest,
                                            validationContext,
                                            cancellationToken);
        }

        /// <summary>
        /// Formats WebRequest and loads response
        /// </summary>
        /// <returns>
        /// Warnings and response
        /// </returns>
        public override async Task<(string, Warning[])> SendRequestAndFormatResponseAsync(CancellationToken cancellationToken)
        {
            var webRequest = WebRequestBuilder.Build(action,
                                                     Project,
                                                     action.FirstInput);

            var p = WebLocationDataConnectorHelper.BuildFrom(action, _webLocationDataConnector);

            // The send path passes no validation context; the base method handles validation and
            // response formatting.
            return await RunRequestForPreviewAsync(webRequest, p, cancellationToken);
        }
    }

}
