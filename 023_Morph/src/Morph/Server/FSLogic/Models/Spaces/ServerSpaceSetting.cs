using System;

namespace Morph.Server.FSLogic.Models.Spaces
{
    /// <summary>
    /// The repository file and the public and uploads folders of a space. Immutable: a change is
    /// made by setting a new object on the space.
    /// </summary>
    [Serializable]
    public sealed class ServerSpaceSetting
    {
        public ServerSpaceSetting(string repositoryFile, string publicFolder, string uploadsFolder)
        {
            RepositoryFile = repositoryFile;
            PublicFolder = publicFolder;
            UploadsFolder = uploadsFolder;
        }

        public string RepositoryFile { get; }

        public string PublicFolder { get; }

        public string UploadsFolder { get; }
    }
}
