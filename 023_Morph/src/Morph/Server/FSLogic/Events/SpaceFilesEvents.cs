using System;
using Morph.Scheduler;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Events
{
    // The events of a task run's outcome and of the files and folders of a space (its own files and
    // its SFTP server) that the web console and the SFTP server raise; the journal records them.

    /// <summary>A run of a task of a space: the space, the task and what started the run.</summary>
    [Serializable]
    public abstract class TaskEventBase : SystemEventBase
    {
        protected TaskEventBase()
        {
        }

        protected TaskEventBase(IServerSpace space, ServerJob job, JobTriggerType jobTriggerType)
        {
            this.Space = space;
            this.Job = job;
            this.JobTriggerType = jobTriggerType;
        }

        public IServerSpace Space { get; }

        public ServerJob Job { get; }

        public JobTriggerType JobTriggerType { get; }
    }

    public sealed partial class TaskFailedEvent
    {
        /// <summary>The run of the task ended with these errors.</summary>
        public TaskFailedEvent(IServerSpace space, ServerJob job, JobTriggerType jobTriggerType, MorphError[] errors)
            : base(space, job, jobTriggerType)
        {
            this.errors = errors;
        }
    }

    public abstract partial class SpaceFilesBaseEvent
    {
        protected SpaceFilesBaseEvent(string eventName, InitiatorContext initiatorContext, IServerSpace space, EventSourceType eventSource)
            : base(eventName, initiatorContext, space)
        {
            this.eventSource = eventSource;
        }

        public IServerSpace Space => this.space;
    }

    /// <summary>A file of the space, by its path.</summary>
    [Serializable]
    public abstract class SpaceFileEventBase : SpaceFilesBaseEvent
    {
        protected SpaceFileEventBase(string eventName, InitiatorContext initiatorContext, IServerSpace space, string filePath)
            : base(eventName, initiatorContext, space, EventSourceType.NewFile(filePath))
        {
            this.FilePath = filePath;
        }

        public string FilePath { get; }
    }

    /// <summary>A folder of the space, by its path.</summary>
    [Serializable]
    public abstract class SpaceFolderEventBase : SpaceFilesBaseEvent
    {
        protected SpaceFolderEventBase(string eventName, InitiatorContext initiatorContext, IServerSpace space, string folderPath)
            : base(eventName, initiatorContext, space, EventSourceType.NewFolder(folderPath))
        {
            this.FolderPath = folderPath;
        }

        public string FolderPath { get; }
    }

    [Serializable] public sealed class FileUploadFinishedEvent : SpaceFileEventBase { public FileUploadFinishedEvent(InitiatorContext initiatorContext, IServerSpace space, string filePath) : base(nameof(FileUploadFinishedEvent), initiatorContext, space, filePath) { } }
    [Serializable] public sealed class FileRenamedEvent : SpaceFileEventBase { public FileRenamedEvent(InitiatorContext initiatorContext, IServerSpace space, string filePath) : base(nameof(FileRenamedEvent), initiatorContext, space, filePath) { } }
    [Serializable] public sealed class FileDownloadStartedEvent : SpaceFileEventBase { public FileDownloadStartedEvent(InitiatorContext initiatorContext, IServerSpace space, string filePath) : base(nameof(FileDownloadStartedEvent), initiatorContext, space, filePath) { } }
    [Serializable] public sealed class FileDeletedEvent : SpaceFileEventBase { public FileDeletedEvent(InitiatorContext initiatorContext, IServerSpace space, string filePath) : base(nameof(FileDeletedEvent), initiatorContext, space, filePath) { } }
    [Serializable] public sealed class FolderCreatedEvent : SpaceFolderEventBase { public FolderCreatedEvent(InitiatorContext initiatorContext, IServerSpace space, string folderPath) : base(nameof(FolderCreatedEvent), initiatorContext, space, folderPath) { } }
    [Serializable] public sealed class FolderRenamedEvent : SpaceFolderEventBase { public FolderRenamedEvent(InitiatorContext initiatorContext, IServerSpace space, string folderPath) : base(nameof(FolderRenamedEvent), initiatorContext, space, folderPath) { } }
    [Serializable] public sealed class FolderDeletedEvent : SpaceFolderEventBase { public FolderDeletedEvent(InitiatorContext initiatorContext, IServerSpace space, string folderPath) : base(nameof(FolderDeletedEvent), initiatorContext, space, folderPath) { } }
    [Serializable] public sealed class FolderHiddenEvent : SpaceFolderEventBase { public FolderHiddenEvent(InitiatorContext initiatorContext, IServerSpace space, string folderPath) : base(nameof(FolderHiddenEvent), initiatorContext, space, folderPath) { } }
    [Serializable] public sealed class FolderUnhiddenEvent : SpaceFolderEventBase { public FolderUnhiddenEvent(InitiatorContext initiatorContext, IServerSpace space, string folderPath) : base(nameof(FolderUnhiddenEvent), initiatorContext, space, folderPath) { } }
    [Serializable] public sealed class SftpFileUploadStartedEvent : SpaceFileEventBase { public SftpFileUploadStartedEvent(InitiatorContext initiatorContext, IServerSpace space, string filePath) : base(nameof(SftpFileUploadStartedEvent), initiatorContext, space, filePath) { } }
    [Serializable] public sealed class SftpFileUploadFinishedEvent : SpaceFileEventBase { public SftpFileUploadFinishedEvent(InitiatorContext initiatorContext, IServerSpace space, string filePath) : base(nameof(SftpFileUploadFinishedEvent), initiatorContext, space, filePath) { } }
    [Serializable] public sealed class SftpFileRenamedEvent : SpaceFileEventBase { public SftpFileRenamedEvent(InitiatorContext initiatorContext, IServerSpace space, string filePath) : base(nameof(SftpFileRenamedEvent), initiatorContext, space, filePath) { } }
    [Serializable] public sealed class SftpFileDownloadStartedEvent : SpaceFileEventBase { public SftpFileDownloadStartedEvent(InitiatorContext initiatorContext, IServerSpace space, string filePath) : base(nameof(SftpFileDownloadStartedEvent), initiatorContext, space, filePath) { } }
    [Serializable] public sealed class SftpFileDeletedEvent : SpaceFileEventBase { public SftpFileDeletedEvent(InitiatorContext initiatorContext, IServerSpace space, string filePath) : base(nameof(SftpFileDeletedEvent), initiatorContext, space, filePath) { } }
    [Serializable] public sealed class SftpFolderCreatedEvent : SpaceFolderEventBase { public SftpFolderCreatedEvent(InitiatorContext initiatorContext, IServerSpace space, string folderPath) : base(nameof(SftpFolderCreatedEvent), initiatorContext, space, folderPath) { } }
    [Serializable] public sealed class SftpFolderRenamedEvent : SpaceFolderEventBase { public SftpFolderRenamedEvent(InitiatorContext initiatorContext, IServerSpace space, string folderPath) : base(nameof(SftpFolderRenamedEvent), initiatorContext, space, folderPath) { } }
    [Serializable] public sealed class SftpFolderDeletedEvent : SpaceFolderEventBase { public SftpFolderDeletedEvent(InitiatorContext initiatorContext, IServerSpace space, string folderPath) : base(nameof(SftpFolderDeletedEvent), initiatorContext, space, folderPath) { } }
}
