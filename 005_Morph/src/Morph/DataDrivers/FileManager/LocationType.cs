namespace Morph.DataDrivers.FileManager
{
    /// <summary>
    /// Kind of storage a location points to. Members have no explicit values, so declaration order
    /// sets their integers; append new types at the end.
    /// </summary>
    public enum LocationType
    {
        /// <summary>
        /// Files on the local machine.
        /// </summary>
        Local,

        /// <summary>
        /// Storage reached through a server link.
        /// </summary>
        ServerLink,

        /// <summary>
        /// SFTP server.
        /// </summary>
        Sftp,

        /// <summary>
        /// Amazon S3 storage.
        /// </summary>
        AmazonS3,

        /// <summary>
        /// Google Drive storage.
        /// </summary>
        GoogleDrive,

        /// <summary>
        /// OneDrive storage.
        /// </summary>
        OneDrive,

        /// <summary>
        /// Dropbox storage.
        /// </summary>
        Dropbox,

        /// <summary>
        /// SharePoint storage.
        /// </summary>
        SharePoint,

        /// <summary>
        /// Azure Blob Storage.
        /// </summary>
        AzureBlobStorage,

        /// <summary>
        /// Public folder location.
        /// </summary>
        PublicFolder,

        /// <summary>
        /// The server names the public folder by where it lies: on the host of its space's computing agent.
        /// </summary>
        PrincipalHost = PublicFolder,

        /// <summary>
        /// Local under the name the desktop file manager reads.
        /// </summary>
        LocalFileSystem = Local,

        /// <summary>
        /// ServerLink under the name the desktop file manager reads (a location on the server the desktop is linked to).
        /// </summary>
        ServerConnector = ServerLink,

        /// <summary>
        /// Local under the name the location tiles read for a drive of this machine.
        /// </summary>
        Drive = Local,

        /// <summary>
        /// AmazonS3 under the name the file manager icons read (any S3-compatible storage).
        /// </summary>
        AmazonS3Storage = AmazonS3,

        /// <summary>
        /// Sftp under the name the file manager icons read (an SSH data connector).
        /// </summary>
        SshSftp = Sftp,

        /// <summary>
        /// Local under the name the file manager icons read (the local folders of this machine).
        /// </summary>
        ActualDevice = Local,

        /// <summary>
        /// ServerLink under the name the file manager icons read: the location that has a path only within a partition (a space) of the linked server.
        /// </summary>
        Logical = ServerLink,

        /// <summary>
        /// Saved searches (the location tiles offer them no upload); no location of this tree is of this type yet.
        /// </summary>
        SavedSearches = 10
    }
}
