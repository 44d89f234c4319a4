using System;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    /// <summary>
    /// Represents modified API environment document information: when it was last changed
    /// </summary>
    [Serializable]
    public sealed class ApiEnvironmentDocumentInfoEditor
    {
        public ApiEnvironmentDocumentInfoEditor(DateTime lastModifyDate)
        {
            this.lastModifyDate = lastModifyDate;
        }

        internal DateTime lastModifyDate;

        public DateTime LastModifyDate => this.lastModifyDate;
    }
}
