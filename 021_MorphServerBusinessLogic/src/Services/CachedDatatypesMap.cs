/*
 * Keeps the bytes of DataTypesMap.xml from the global config folder in memory and hands them out
 * as streams. Initialize must run first. Until then, and whenever the file is 1,000,000 bytes or
 * larger, the content is an empty array, so readers get an empty stream rather than null.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services
{
    public class CachedDatatypesMap : ICachedDatatypesMap
    {
        private readonly IFileSystem _fileSystem;
        private readonly IServerLogger serverLogger;
        private readonly ISystemPathResolver _systemPathResolver;
        private byte[] _content = new byte[] { };

        public CachedDatatypesMap(IFileSystem fileSystem, IServerLogger serverLogger, ISystemPathResolver systemPathResolver)
        {
            _fileSystem = fileSystem;
            this.serverLogger = serverLogger;
            _systemPathResolver = systemPathResolver;
        }

        public Stream GetContent()
        {
            // Each call wraps the shared buffer in a new stream, so every caller gets its own read
            // position.
            return new MemoryStream(_content);
        }

        public void Initialize()
        {
            try
            {
                // The config folder of the system folder (the server's working folder, where its start
                // lays out config/DataTypesMap.xml), named without the Windows-only relative path.
                var filename = _systemPathResolver.MapGlobalConfigPath("DataTypesMap.xml");
                var fileinfo = _fileSystem.FileInfo.FromFileName(filename);
                _content = fileinfo.Length < 1000000 ? _fileSystem.File.ReadAllBytes(filename) : new byte[] { };
            }
            catch (Exception ex)
            {
                serverLogger.LogException(ex, "unable to read datatypesmap");
                // The exception is logged and rethrown, so a missing or unreadable file fails
                // Initialize and leaves the earlier content unchanged.
                throw;
            }

        }
    }
}
