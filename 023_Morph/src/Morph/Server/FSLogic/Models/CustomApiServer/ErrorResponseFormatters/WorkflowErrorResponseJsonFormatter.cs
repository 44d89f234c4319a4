/*
 * Renders workflow error data as JSON that carries both the top-level code and message and the
 * individual workflow errors and warnings. Each error becomes a WorkflowErrorItem and each recent
 * warning a WorkflowWarningItem. The two arrays form a WorkflowInnerError, which is attached to
 * WorkflowErrorJsonData together with the code and message. That object is wrapped in
 * ErrorJsonEnvelope, serialized with Json.NET, and always returned as Some with a UTF-8 JSON
 * content type.
 */
using System;
using System.Linq;
using Microsoft.FSharp.Core;
using Newtonsoft.Json;

namespace Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters
{
    [Serializable]
    public sealed partial class WorkflowErrorResponseJsonFormatter : IErrorFormatter
    {
        Type IErrorFormatter.SupportedType => typeof(WorkflowErrorResponseData);

        public FSharpOption<RenderedErrorResponse> Format(WorkflowErrorResponseData data)
        {
            // A null location becomes None instead of an option holding null, so no location
            // description is dereferenced.
            var errors =
                data.errors
                    .Select(error =>
                        new WorkflowErrorItem(
                            error.message,
                            error.innerMessages,
                            error.location == null ? null : FSharpOption<string>.Some(error.location.Description)
                        )
                    )
                    .ToArray();

            // The warning's event id is stored as text; ToArray materializes both lists before
            // they are handed to WorkflowInnerError.
            var warnings =
                data.warnings
                    .Select(rew =>
                        new WorkflowWarningItem(
                            rew.warning.Message,
                            rew.warning.Location == null ? null : FSharpOption<string>.Some(rew.warning.Location.Description),
                            rew.warning.RuntimeName,
                            rew.warning.RuntimeSpecificEventId.ToString()
                        )
                    )
                    .ToArray();

            var ie = new WorkflowInnerError(errors, warnings);

            // Code and message are set after construction, alongside the inner error passed to the
            // constructor.
            var ej = new WorkflowErrorJsonData(ie)
            {
                code    = data.code,
                message = data.message
            };

            var content = JsonConvert.SerializeObject(new ErrorJsonEnvelope(ej));

            return FSharpOption<RenderedErrorResponse>.Some(new RenderedErrorResponse(content.ToString(), "application/json; charset=utf-8"));
        }
    }
}
