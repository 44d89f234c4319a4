using System;

namespace Morph.Server.FSLogic.Models
{
    public abstract partial class FeatureConfigurationException
    {
        protected FeatureConfigurationException(string code, string message, Exception innerException)
            : base(message, innerException)
        {
            this.code = code;
        }

        /// <summary>The feature error code callers match on.</summary>
        public string Code => this.code;
    }
}
