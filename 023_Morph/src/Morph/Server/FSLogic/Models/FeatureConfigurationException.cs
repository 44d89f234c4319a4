using System;

using Morph.Server.FSLogic;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Base exception type for application features
    /// </summary>
    [Serializable]
    public abstract partial class FeatureConfigurationException : Exception
    {
        /// <summary>
        /// The class is abstract, so the code always comes from a feature-specific subtype.
        /// </summary>
        internal string code;
    }
}
