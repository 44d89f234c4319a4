/*
 * Runs an ImportWebApiAction for the web request previewer base. Both methods rebuild the request
 * and the connector from the action on every call, so each call sees the action's current
 * settings. PreviewRequestAsync hands the request to FormatRequestAsync.
 * SendRequestAndFormatResponseAsync builds a driver, executes the request, wraps the returned
 * fields in a Dataset and returns the warnings gathered in the validation context.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.FSContracts;
using Project = Morph.CSContracts.Project;
using Microsoft.FSharp.Core;
using Morph.CSContracts;

namespace Morph.DataDrivers.WebRequests
{
    public sealed class ImportWebApiPreviewer : WebRequestPreviewerBase<Dataset>
    {
        private readonly ImportWebApiAction _action;

        public ImportWebApiPreviewer(ImportWebApiAction action, FSharpOption<WebLocationDataConnector> webLocationDataConnector, Project project) : base(webLocationDataConnector, project)
        {
            this._action = action ?? throw new ArgumentNullException(nameof(action));
        }


        public override async Task<(string, Warning[])> PreviewRequestAsync(CancellationToken cancellationToken)
        {
            var validationContext = new WebRequestValidationContext();
            var webRequest = WebRequestBuilder.Build(_action, Project, _action.FirstInput);
            var webLocationDataConnector = WebLocationDataConnectorHelper.BuildFrom(_action, this._webLocationDataConnector);
            return await FormatRequestAsync(webLocationDataConnector, webRequest, validationContext, cancellationToken);
        }

        public async override Task<(Dataset, Warning[])> SendRequestAndFormatResponseAsync(CancellationToken cancellationToken)
        {
            var webRequest = WebRequestBuilder.Build(_action, Project, _action.FirstInput);
            var webLocationDataConnector = WebLocationDataConnectorHelper.BuildFrom(_action, this._webLocationDataConnector);
            var validationContext = new WebRequestValidationContext();
            // The same validation context goes to the driver builder and to Execute, so warnings
            // from both end up in the returned list; the driver is disposed when the method exits.
            using var driver = ImportWebApiDriverBuilder.Build(webLocationDataConnector, _action.ParsingMode, validationContext);
            return (new Dataset(await driver.Execute(webRequest, validationContext, cancellationToken)), validationContext.GetWarningsAsObjects());
        }
    }
}
