using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// The general part of a journal record: the row id, the event name and category, the schema
    /// version of the record and when the event happened (the id, event_name, event_category,
    /// event_schema_version and timestamp columns).
    /// </summary>
    [Serializable]
    public sealed class EventMetadataSection
    {
        internal long id;
        internal string eventName;
        internal string eventCategory;
        internal int eventSchemaVersion;
        internal DateTime timestamp;

        public EventMetadataSection(long id, string eventName, string eventCategory, int eventSchemaVersion, DateTime timestamp)
        {
            this.id = id;
            this.eventName = eventName;
            this.eventCategory = eventCategory;
            this.eventSchemaVersion = eventSchemaVersion;
            this.timestamp = timestamp;
        }

        public long Id => id;
        public string EventName => eventName;
        public string EventCategory => eventCategory;
        public int EventSchemaVersion => eventSchemaVersion;
        public DateTime Timestamp => timestamp;
    }

    /// <summary>
    /// Who started the journaled action, as the journal stores it (the initiator_* columns,
    /// authentication_type and user_role).
    /// </summary>
    [Serializable]
    public sealed class SerializedInitiatorContextSection
    {
        internal string initiatorType;
        internal string initiatorSubtype;
        internal string initiatorDetail;
        internal FSharpOption<string> initiatorIp;
        internal string authenticationType;
        internal FSharpOption<string> authenticationUserRole;

        public SerializedInitiatorContextSection(string initiatorType, string initiatorSubtype, string initiatorDetail,
            FSharpOption<string> initiatorIp, string authenticationType, FSharpOption<string> authenticationUserRole)
        {
            this.initiatorType = initiatorType;
            this.initiatorSubtype = initiatorSubtype;
            this.initiatorDetail = initiatorDetail;
            this.initiatorIp = initiatorIp;
            this.authenticationType = authenticationType;
            this.authenticationUserRole = authenticationUserRole;
        }

        public string InitiatorType => initiatorType;
        public string InitiatorSubtype => initiatorSubtype;
        public string InitiatorDetail => initiatorDetail;
        public FSharpOption<string> InitiatorIPAddr => initiatorIp;
        public string AuthenticationType => authenticationType;
        public FSharpOption<string> UserRole => authenticationUserRole;
    }

    /// <summary>
    /// What the journaled event is about: a source kind and its identity (source_type, source_detail).
    /// </summary>
    [Serializable]
    public sealed class SerializedEventSourceSection
    {
        internal string sourceType;
        internal string sourceDetail;

        public SerializedEventSourceSection(string sourceType, string sourceDetail)
        {
            this.sourceType = sourceType;
            this.sourceDetail = sourceDetail;
        }

        public string SourceType => sourceType;
        public string SourceDetail => sourceDetail;
    }

    /// <summary>
    /// The project an event concerns (project_path, project_last_edited_timestamp).
    /// </summary>
    [Serializable]
    public sealed class ProjectDetailsSection
    {
        internal string projectPath;
        /// <summary>None when the project's last edit time is not known.</summary>
        internal FSharpOption<DateTime> projectLastEditedTimestamp;

        public ProjectDetailsSection(string projectPath, FSharpOption<DateTime> projectLastEditedTimestamp)
        {
            this.projectPath = projectPath;
            this.projectLastEditedTimestamp = projectLastEditedTimestamp;
        }

        public string ProjectPath => projectPath;
        public FSharpOption<DateTime> ProjectLastEditedTimestamp => projectLastEditedTimestamp;
    }

    /// <summary>
    /// The outcome of a finished run session (scope, result, counts, the XML documents and the run's
    /// start and duration).
    /// </summary>
    [Serializable]
    public sealed class RunSessionFinishedEventPayloadSection
    {
        internal string scope;
        internal FSharpOption<string> recentStatusesXml;
        internal string result;
        internal FSharpOption<string> resultDetailXml;
        internal FSharpOption<string> parametersXml;
        internal int errorsCount;
        internal int warningsCount;
        internal long elapsedMilsecs;
        internal FSharpOption<string> warningsXml;
        internal DateTime startTimestamp;

        public RunSessionFinishedEventPayloadSection(string scope, FSharpOption<string> recentStatusesXml, string result,
            FSharpOption<string> resultDetailXml, FSharpOption<string> parametersXml, int errorsCount, int warningsCount,
            long elapsedMilsecs, FSharpOption<string> warningsXml, DateTime startTimestamp)
        {
            this.scope = scope;
            this.recentStatusesXml = recentStatusesXml;
            this.result = result;
            this.resultDetailXml = resultDetailXml;
            this.parametersXml = parametersXml;
            this.errorsCount = errorsCount;
            this.warningsCount = warningsCount;
            this.elapsedMilsecs = elapsedMilsecs;
            this.warningsXml = warningsXml;
            this.startTimestamp = startTimestamp;
        }

        public string Scope => scope;
        public FSharpOption<string> RecentStatusesXml => recentStatusesXml;
        public string Result => result;
        public FSharpOption<string> ResultDetailXml => resultDetailXml;
        public FSharpOption<string> ParametersXml => parametersXml;
        public int ErrorsCount => errorsCount;
        public int WarningsCount => warningsCount;
        public long ElapsedMilliseconds => elapsedMilsecs;
        public FSharpOption<string> WarningsXml => warningsXml;
        public DateTime StartTimestamp => startTimestamp;
    }

    /// <summary>
    /// The computing agent that ran the session (worker_guid, worker_label).
    /// </summary>
    [Serializable]
    public sealed class WorkerDetailsSection
    {
        internal Guid workerGuid;
        internal string workerLabel;

        public WorkerDetailsSection(Guid workerGuid, string workerLabel)
        {
            this.workerGuid = workerGuid;
            this.workerLabel = workerLabel;
        }

        public Guid WorkerGuid => workerGuid;
        public string WorkerLabel => workerLabel;
    }

    /// <summary>
    /// One row of the actions journal: the space it happened in (None for events outside a space)
    /// and its sections; the project, run-session and worker sections are None when the event has
    /// no such data.
    /// </summary>
    [Serializable]
    public sealed class JournalEventFullRecord
    {
        internal FSharpOption<string> spaceName;
        internal EventMetadataSection metadataSection;
        internal SerializedInitiatorContextSection serializedInitiatorContextSection;
        internal SerializedEventSourceSection serializedEventSourceSection;
        internal FSharpOption<ProjectDetailsSection> projectDetailsSection;
        internal FSharpOption<RunSessionFinishedEventPayloadSection> runSessionFinishedEventPayloadSection;
        internal FSharpOption<WorkerDetailsSection> workerDetailsSection;

        public JournalEventFullRecord(FSharpOption<string> spaceName, EventMetadataSection metadataSection,
            SerializedInitiatorContextSection serializedInitiatorContextSection,
            SerializedEventSourceSection serializedEventSourceSection,
            FSharpOption<ProjectDetailsSection> projectDetailsSection,
            FSharpOption<RunSessionFinishedEventPayloadSection> runSessionFinishedEventPayloadSection,
            FSharpOption<WorkerDetailsSection> workerDetailsSection)
        {
            this.spaceName = spaceName;
            this.metadataSection = metadataSection;
            this.serializedInitiatorContextSection = serializedInitiatorContextSection;
            this.serializedEventSourceSection = serializedEventSourceSection;
            this.projectDetailsSection = projectDetailsSection;
            this.runSessionFinishedEventPayloadSection = runSessionFinishedEventPayloadSection;
            this.workerDetailsSection = workerDetailsSection;
        }

        public FSharpOption<string> SpaceName => spaceName;
        public EventMetadataSection EventMetadata => metadataSection;
        public SerializedInitiatorContextSection InitiatorContext => serializedInitiatorContextSection;
        public SerializedEventSourceSection SerializedEventSource => serializedEventSourceSection;
        public FSharpOption<ProjectDetailsSection> ProjectDetails => projectDetailsSection;
        public FSharpOption<RunSessionFinishedEventPayloadSection> RunSessionFinishedEventPayload => runSessionFinishedEventPayloadSection;
        public FSharpOption<WorkerDetailsSection> WorkerDetails => workerDetailsSection;

        // The names the journal view rules read: the event's metadata, and its space (kept by name).
        internal EventMetadataSection eventType => metadataSection;
        internal FSharpOption<string> spaceId => spaceName;
    }
}
