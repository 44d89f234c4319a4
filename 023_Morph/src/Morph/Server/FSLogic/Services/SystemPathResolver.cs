using System;
using System.IO.Abstractions;

namespace Morph.Server.FSLogic.Services
{
    /// <summary>
    /// Maps the server's locations onto the system folder (config, journal, vault, spaceless
    /// repository, other logs) and the application folder, the layout the split-brain check
    /// lists.
    /// </summary>
    [Serializable]
    public class SystemPathResolver : ISystemPathResolver, IApplicationPathMappingService
    {
        internal IFileSystem fileSystem;
        internal string appRootDirectory;
        internal string systemFolder;

        public SystemPathResolver(IFileSystem fileSystem, string appRootDirectory, string systemFolder)
        {
            this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            this.appRootDirectory = appRootDirectory;
            this.systemFolder = systemFolder;
        }

        public string MapGlobalConfigPath(string relativePath) => fileSystem.Path.Combine(systemFolder, "config", relativePath);

        public string GetSettingsXmlPath() => MapGlobalConfigPath("settings.xml");

        public string MapAppDirectoryPath(string relativePath) => fileSystem.Path.Combine(appRootDirectory, relativePath);

        public string AppRootDirectory => appRootDirectory;

        public string OtherLogsFolder => fileSystem.Path.Combine(systemFolder, "Other logs");

        public string EmbeddedJournalDbPath => fileSystem.Path.Combine(systemFolder, "journal.db");

        public string PasswordVaultPath => fileSystem.Path.Combine(systemFolder, "servervault");

        public string SpacelessRepoPath => fileSystem.Path.Combine(systemFolder, "spacelessrepo");
    }
}
