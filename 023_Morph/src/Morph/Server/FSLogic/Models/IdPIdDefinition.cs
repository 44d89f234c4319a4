using System;

using Morph.Server.FSLogic;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Represents identity provider type
    /// </summary>
    [Serializable]
    public partial class IdPIdDefinition
    {
        /// <summary>
        /// Identity provider type
        /// </summary>
        internal IdPType idPType;

        /// <summary>
        /// Identity provider identity type with specific valid values or no specified values
        /// </summary>
        internal IdPId idPId;

        /// <summary>
        /// Friendly display name
        /// </summary>
        internal string displayName;
    }
}
