using System;

namespace Morph.Server.FSLogic.Models.CustomApiServer.ServicesModels
{
    /// <summary>
    /// A request to store new API environment settings, under a version condition; a forced
    /// reload reads and compiles the endpoints again even when the base path did not change.
    /// </summary>
    [Serializable]
    public sealed class UpdateEnvironmentRequest
    {
        public UpdateEnvironmentRequest(ApiServerEnvironmentSettings settings, DocumentVersionMatchCondition rowVersion, bool forceApiModuleReload)
        {
            this.Settings = settings;
            this.RowVersion = rowVersion;
            this.ForceApiModuleReload = forceApiModuleReload;
        }

        public ApiServerEnvironmentSettings Settings { get; }

        public DocumentVersionMatchCondition RowVersion { get; }

        public bool ForceApiModuleReload { get; }
    }
}
