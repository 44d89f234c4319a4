using System;

namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// When Morph pushes its local Web Task definitions to Webhook Gateway, they are validated and can give
    /// validation errors such as missing file, space, etc.
    /// </summary>
    [Serializable]
    public abstract class GatewaySyncValidationErrorBase
    {
        // ReSharper disable InconsistentNaming
        internal string[] errorMessage;
        // ReSharper restore InconsistentNaming

        protected GatewaySyncValidationErrorBase()
        {
        }

        protected GatewaySyncValidationErrorBase(string[] errorMessage)
        {
            this.errorMessage = errorMessage;
        }

        /// <summary>The messages the gateway gave for this error.</summary>
        public string[] ErrorMessage => this.errorMessage;
    }
}
