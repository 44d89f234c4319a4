using System;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Where the server keeps its own (internal) journal database: the SQLite file the journal
    /// connector opens when no external database is configured.
    /// </summary>
    [Serializable]
    public sealed class JournalDbSettings
    {
        internal readonly string internalDbFilePath;

        public JournalDbSettings(string internalDbFilePath)
        {
            this.internalDbFilePath = internalDbFilePath;
        }

        public string InternalDbFilePath => internalDbFilePath;
    }
}
