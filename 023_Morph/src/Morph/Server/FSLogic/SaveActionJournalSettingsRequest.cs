using System;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic
{
    /// <summary>
    /// A change of where the actions journal is kept; the given location becomes the preferred one.
    /// </summary>
    [Serializable]
    public sealed class SaveActionJournalSettingsRequest
    {
        public readonly JournalDbConfiguration updatedConfiguration;

        public SaveActionJournalSettingsRequest(JournalDbConfiguration updatedConfiguration)
        {
            this.updatedConfiguration = updatedConfiguration ?? throw new ArgumentNullException(nameof(updatedConfiguration));
        }
    }
}
