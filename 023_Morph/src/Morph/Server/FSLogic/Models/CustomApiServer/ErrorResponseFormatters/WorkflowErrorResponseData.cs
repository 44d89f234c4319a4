using System;

namespace Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters
{
    /// <summary>
    /// The error response of a workflow that failed: a code and summary, the workflow's errors and
    /// its recent warnings.
    /// </summary>
    [Serializable]
    public sealed class WorkflowErrorResponseData : ApiServerErrorResponseData, IWorkflowError
    {
        internal MorphError[] errors;
        internal RecentWarningItem[] warnings;

        public WorkflowErrorResponseData(string code, string message, MorphError[] errors, RecentWarningItem[] warnings)
        {
            this.code = code;
            this.message = message;
            this.errors = errors ?? Array.Empty<MorphError>();
            this.warnings = warnings ?? Array.Empty<RecentWarningItem>();
        }
    }
}
