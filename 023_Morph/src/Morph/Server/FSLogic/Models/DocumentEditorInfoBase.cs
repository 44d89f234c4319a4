using System;

using Morph.Server.FSLogic;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Base model for document editing-related information
    /// </summary>
    [Serializable]
    public abstract class DocumentEditorInfoBase
    {
        /// <summary>
        /// Shared by every derived editor info type; the DateTime kind is not fixed here.
        /// </summary>
        internal DateTime lastModified;
    }
}
