/*
 * Opens files as read-only memory-mapped files named by a fresh GUID and keeps them in a
 * concurrent map under that GUID until they are closed. OpenRead returns a handle carrying the
 * GUID and the file size. CloseFile and CloseAll remove entries and dispose their mappings.
 */
using Morph.Agent.Interfaces;
using Morph.Agent.Model.Files;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Abstractions;
using System.IO.MemoryMappedFiles;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Morph.Agent.Services
{
    /// <summary>  This class holds references to memory MemoryMappedFiles to enable streaming of large files from the C# code to the F# Providers  </summary>
    public class MemoryMappedFilesManager : IMemoryMappedFilesManager
    {
        private readonly IFileSystem _fileSystem;
        private readonly ConcurrentDictionary<string, MemoryMappedFileEntity> _memoryMappedFiles = new ConcurrentDictionary<string, MemoryMappedFileEntity>();

        public MemoryMappedFilesManager(IFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
        }

        private string GenerateHandleId()
        {
            return Guid.NewGuid().ToString();
        }

        public void CloseFile(MMFFileHandle fileHandle)
        {
            if (fileHandle == null)
            {
                throw new ArgumentNullException(nameof(fileHandle));
            }

            // An unknown or already closed handle id is ignored, so closing the same handle a
            // second time does nothing.
            if (_memoryMappedFiles.TryRemove(fileHandle.HandleId, out var removedItem))
            {
                removedItem.MemoryMappedFile.Dispose();
            }
        }

        public MMFFileHandle OpenRead(string filePath)
        {
            if (string.IsNullOrEmpty(filePath)) throw new ArgumentException($"{nameof(filePath)} is empty", nameof(filePath));
            var handle = GenerateHandleId();

            // The mapping grants read access to the world SID, so any process can open it by the
            // GUID name returned in the handle.
            var mmfSecurity = new MemoryMappedFileSecurity();
            var everyoneIdentity = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            mmfSecurity.AddAccessRule(new AccessRule<MemoryMappedFileRights>(everyoneIdentity, MemoryMappedFileRights.Read, AccessControlType.Allow));

            var fileInfo = _fileSystem.FileInfo.FromFileName(filePath);
            var fileSize = fileInfo.Length;

            // Mapping an empty file with capacity 0 throws, so a zero-length file gets a handle
            // with FileSize 0, no HandleId and no registered mapping.
            if (fileSize > 0)
            {
                var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);

                // Capacity 0 maps the whole file, and leaveOpen false makes disposing the mapping
                // also close the FileStream.
                var memoryMappedFile = MemoryMappedFile.CreateFromFile(fileStream, handle, 0,
                    MemoryMappedFileAccess.Read, mmfSecurity,
                    HandleInheritability.None, false);

                var entity = new MemoryMappedFileEntity(memoryMappedFile);
                _memoryMappedFiles.TryAdd(handle, entity);

                return new MMFFileHandle { FileSize = fileSize, HandleId = handle };
            }
            else
            {
                return new MMFFileHandle { FileSize = 0 };
            }
        }

        public void CloseAll()
        {
            foreach (var memoryMappedFile in _memoryMappedFiles)
            {
                // TryRemove keeps an entry that a concurrent CloseFile removed first from being
                // disposed twice. The ConcurrentDictionary enumerator allows removal during the
                // loop.
                if (_memoryMappedFiles.TryRemove(memoryMappedFile.Key, out var removedItem))
                {
                    removedItem.MemoryMappedFile.Dispose();
                }
            }
        }
    }
}
