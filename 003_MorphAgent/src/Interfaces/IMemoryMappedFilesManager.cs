/*
 * Opens files for reading as memory-mapped handles, closes them one at a time or all at once, and
 * signals when its queue empties.
 */
using Morph.Agent.Model.Files;
using Morph.Agent.RPCModels;
using System;

namespace Morph.Agent.Interfaces
{
    interface IMemoryMappedFilesManager
    {
        MMFFileHandle OpenRead(string filePath);

        void CloseFile(MMFFileHandle fileHandle);

        void CloseAll();

        bool IsQueueEmpty { get; }

        event EventHandler FilesQueueEmpty;
    }
}
