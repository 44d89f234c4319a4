using System;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Locations;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Events
{
    // The events of the files and folders of a space's remote locations (the storages of its data connectors) that
    // the server's file manager raises; the journal records them.

    /// <summary>A file of a remote location: the kind of location and the file's path there.</summary>
    [Serializable]
    public sealed class RemoteFileData
    {
        public RemoteFileData(LocationType locationType, string filePath)
        {
            this.LocationType = locationType;
            this.FilePath = filePath;
        }

        public LocationType LocationType { get; }

        public string FilePath { get; }

        /// <summary>A file by its name in the current folder of the location.</summary>
        public static RemoteFileData CreateWithFileName(ILocationWithDataConnector location, string fileName) =>
            new RemoteFileData(location.LocationType, RemotePath.Combine(location.Path, fileName));

        /// <summary>A file by its full path in the location.</summary>
        public static RemoteFileData CreateWithFilePath(ILocationWithDataConnector location, string filePath) =>
            new RemoteFileData(location.LocationType, filePath);
    }

    /// <summary>A folder of a remote location: the kind of location and the folder's path there.</summary>
    [Serializable]
    public sealed class RemoteFolderData
    {
        public RemoteFolderData(LocationType locationType, string folderPath)
        {
            this.LocationType = locationType;
            this.FolderPath = folderPath;
        }

        public LocationType LocationType { get; }

        public string FolderPath { get; }

        /// <summary>A folder by its name in the current folder of the location.</summary>
        public static RemoteFolderData CreateWithFolderName(ILocationWithDataConnector location, string folderName) =>
            new RemoteFolderData(location.LocationType, RemotePath.Combine(location.Path, folderName));

        /// <summary>A folder by its full path in the location.</summary>
        public static RemoteFolderData CreateWithFolderPath(ILocationWithDataConnector location, string folderPath) =>
            new RemoteFolderData(location.LocationType, folderPath);
    }

    internal static class RemotePath
    {
        /// <summary>The location paths are separated by slashes ("/a/b" and "c" give "/a/b/c").</summary>
        public static string Combine(string folderPath, string name) =>
            string.IsNullOrEmpty(folderPath) ? name : folderPath.TrimEnd('/') + "/" + name;
    }

    /// <summary>A file of a remote location of the space.</summary>
    [Serializable]
    public abstract class RemoteFileEventBase : SpaceFilesBaseEvent
    {
        protected RemoteFileEventBase(string eventName, InitiatorContext initiatorContext, IServerSpace space, RemoteFileData file)
            : base(eventName, initiatorContext, space, EventSourceType.NewFile(file.FilePath))
        {
            this.File = file;
        }

        public RemoteFileData File { get; }
    }

    /// <summary>A folder of a remote location of the space.</summary>
    [Serializable]
    public abstract class RemoteFolderEventBase : SpaceFilesBaseEvent
    {
        protected RemoteFolderEventBase(string eventName, InitiatorContext initiatorContext, IServerSpace space, RemoteFolderData folder)
            : base(eventName, initiatorContext, space, EventSourceType.NewFolder(folder.FolderPath))
        {
            this.Folder = folder;
        }

        public RemoteFolderData Folder { get; }
    }

    [Serializable] public sealed class RemoteFileDownloadStartedEvent : RemoteFileEventBase { public RemoteFileDownloadStartedEvent(InitiatorContext initiatorContext, IServerSpace space, RemoteFileData file) : base(nameof(RemoteFileDownloadStartedEvent), initiatorContext, space, file) { } }
    [Serializable] public sealed class RemoteFileUploadFinishedEvent : RemoteFileEventBase { public RemoteFileUploadFinishedEvent(InitiatorContext initiatorContext, IServerSpace space, RemoteFileData file) : base(nameof(RemoteFileUploadFinishedEvent), initiatorContext, space, file) { } }
    [Serializable] public sealed class RemoteFileRenamedEvent : RemoteFileEventBase { public RemoteFileRenamedEvent(InitiatorContext initiatorContext, IServerSpace space, RemoteFileData file) : base(nameof(RemoteFileRenamedEvent), initiatorContext, space, file) { } }
    [Serializable] public sealed class RemoteFileDeletedEvent : RemoteFileEventBase { public RemoteFileDeletedEvent(InitiatorContext initiatorContext, IServerSpace space, RemoteFileData file) : base(nameof(RemoteFileDeletedEvent), initiatorContext, space, file) { } }
    [Serializable] public sealed class RemoteFolderCreatedEvent : RemoteFolderEventBase { public RemoteFolderCreatedEvent(InitiatorContext initiatorContext, IServerSpace space, RemoteFolderData folder) : base(nameof(RemoteFolderCreatedEvent), initiatorContext, space, folder) { } }
    [Serializable] public sealed class RemoteFolderRenamedEvent : RemoteFolderEventBase { public RemoteFolderRenamedEvent(InitiatorContext initiatorContext, IServerSpace space, RemoteFolderData folder) : base(nameof(RemoteFolderRenamedEvent), initiatorContext, space, folder) { } }
    [Serializable] public sealed class RemoteFolderDeletedEvent : RemoteFolderEventBase { public RemoteFolderDeletedEvent(InitiatorContext initiatorContext, IServerSpace space, RemoteFolderData folder) : base(nameof(RemoteFolderDeletedEvent), initiatorContext, space, folder) { } }
}
