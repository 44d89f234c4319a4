namespace Morph.Server.BusinessLogic.Boards.FileManager {
    
    /// <summary>
    /// Represents the File Manager section configuration for a board.
    /// </summary>
    public class FileManagerSection : BoardSection, ICanBeIncomplete, IHasConfigurationError {

        /// <summary>
        /// Folder path. Only local file system directories can be subscribed.
        /// </summary>
        public string FolderPath { get; set; } = string.Empty;

        /// <summary>
        /// Decides whether ConnectorName is required for completeness.
        /// </summary>
        public FileManagerSectionSource Source { get; set; }

        /// <summary>
        /// This value is only applicable when <see cref="Source"/> is set to <see cref="FileManagerSectionSource.RemoteLocation"/>.
        /// If the name is given, it *must* point to an existing connector with a given name.
        ///</summary>
        public string ConnectorName { get; set; }

        /// <summary>
        /// This partition name *must* point to a subdirectory (at the first level) in the <see cref="FolderPath"/>.
        /// </summary>
        public string PartitionName { get; set; }

        /// <summary>
        /// True when <see cref="Source"/> is <see cref="FileManagerSectionSource.RemoteLocation"/> and the <see cref="ConnectorName"/> is null or empty,
        /// or when <see cref="FolderPath"/> is not set (because the changes have not been yet acknowledged, as per contract).
        /// </summary>
        public bool IsIncomplete {
            get {
                // A null or empty FolderPath (the default) counts as unset. A connector is
                // required only for a remote source, and whitespace-only names count as missing.
                return string.IsNullOrEmpty(this.FolderPath) ||
                       (this.Source == FileManagerSectionSource.RemoteLocation && string.IsNullOrWhiteSpace(this.ConnectorName));
            }
        }

        /// <summary>
        /// Separate from IsIncomplete: a complete section can still carry an error message here.
        /// </summary>
        public string ConfigurationError { get; set; }
    }
}
