using System;

namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// A validation error the gateway gave for a web task (for one of its fields or parameters).
    /// </summary>
    [Serializable]
    public abstract class GatewayWebTaskSyncValidationErrorBase : GatewaySyncValidationErrorBase
    {
        protected GatewayWebTaskSyncValidationErrorBase(string[] errorMessage) : base(errorMessage)
        {
        }
    }
}
