using System;
using System.IO;
using System.IO.Abstractions;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services
{
    public class CachedDatatypesMap : ICachedDatatypesMap
    {
        private readonly IFileSystem _fileSystem;
        private readonly IServerLogger serverLogger;
        private byte[] _content = new byte[] { };

        public CachedDatatypesMap(IFileSystem fileSystem, IServerLogger serverLogger)
        {
            _fileSystem = fileSystem;
            this.serverLogger = serverLogger;
        }

        public Stream GetContent()
        {
            return new MemoryStream(_content);
        }

        public void Initialize()
        {
            try
            {
                var filename = @".\config\DataTypesMap.xml";
                var fileinfo = _fileSystem.FileInfo.FromFileName(filename);
                _content = fileinfo.Length < 1000000 ? _fileSystem.File.ReadAllBytes(filename) : null;
            }
            catch (Exception ex)
            {
                serverLogger.LogException(ex, "unable to read datatypesmap");
                throw;
            }

        }
    }
}
