/*
 * Defines the data passed into and out of a computing-agent run session: the start request and its
 * options, the start response, the events reported while it runs, and its final state. Events,
 * states and start-failure reasons are abstract bases whose cases are nested sealed classes, told
 * apart by type, and several cases carry nothing beyond their base. A start request bundles the
 * project reference, parameters, uploaded files, options and computation id. Constructors reject
 * null for the parts they require, and both Failure cases turn a null error array into an empty
 * one.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Exceptions;
using Morph.CSContracts.Errors;
using Morph.Engine;
using Morph.Engine.RunSession;
using Morph.FSContracts;
using Morph.FSContracts.RunEnvironments;
using Morph.Server.FSLogic.Models;
using Newtonsoft.Json;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession
{
    /// <summary>
    /// Engine model built from a module, plus the project file's last write time in UTC, which
    /// stays null until set.
    /// </summary>
    public class RunSessionModel : Morph.Engine.Model
    {
        public DateTime? ProjectFileLastWriteTimeUtc { get; set; }

        public RunSessionModel(CSContracts.Module modul)
            : base(modul)
        {
        }
    }

    /// <summary>
    /// Each property is left out of the JSON when it is null, so a serialized info holds only the
    /// parts that were set.
    /// </summary>
    public class RunSessionInfo
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Tag { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string RunSessionToken { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public RunSessionStateModel RunSessionState { get; set; }
    }


    /// <summary>
    /// Every event records when it happened and which computation it belongs to; the constructor is
    /// protected so only subclasses create events.
    /// </summary>
    public abstract class RunSessionEvent
    {
        protected RunSessionEvent(DateTime timestamp, string computationId)
        {
            Timestamp = timestamp;
            ComputationId = computationId;
        }

        public DateTime Timestamp { get; }
        public string ComputationId { get; }

        public sealed class Started : RunSessionEvent
        {
            /// <summary>
            /// Both lists start empty, so a Started event with no altered parameters or warnings
            /// has empty lists rather than null.
            /// </summary>
            public List<AssignedParameter> AlteredParameters { get; set; } = new List<AssignedParameter>();
            public List<Warning> Warnings { get; set; } = new List<Warning>();


            /// <summary>
            /// Only the session id is fixed at construction; the file path, write time and display
            /// name are set afterwards and may remain null.
            /// </summary>
            public Started(DateTime timestamp, string computationId, Guid runSessionId)
                : base(timestamp, computationId)
            {
                this.RunSessionId = runSessionId;
            }

            public string FilePath { get; set; }
            public DateTime? FileLastWriteTimeUtc { get; set; }

            public string ModuleDisplayName { get; set; }

            public Guid RunSessionId { get; }
        }

        public sealed class StartFailed : RunSessionEvent
        {
            public StartFailed(DateTime timestamp, string computationId, StartFailedReason reason)
                : base(timestamp, computationId)
            {
                // A start failure must name its reason, either Cancelled or Failure.
                this.Reason = reason ?? throw new ArgumentNullException(nameof(reason));
            }

            public StartFailedReason Reason { get; }
        }

        public sealed class ActionStarted : RunSessionEvent
        {
            public ActionStarted(DateTime timestamp, string computationId)
                : base(timestamp, computationId)
            {
            }
        }

        public sealed class ActionCompleted : RunSessionEvent
        {
            /// <summary>
            /// Starts empty so readers can enumerate warnings without a null check.
            /// </summary>
            public List<Warning> Warnings { get; set; } = new List<Warning>();

            public ActionCompleted(DateTime timestamp, string computationId)
                : base(timestamp, computationId)
            {
            }
        }

        public sealed class ActionFailed : RunSessionEvent
        {
            public ActionFailed(DateTime timestamp, string computationId)
                : base(timestamp, computationId)
            {
            }
        }

        public sealed class StatusTextChanged : RunSessionEvent
        {
            /// <summary>
            /// Set after construction and null until assigned.
            /// </summary>
            public string StatusText { get; set; }

            public StatusTextChanged(DateTime timestamp, string computationId)
                : base(timestamp, computationId)
            {
            }
        }

        public sealed class Finished : RunSessionEvent
        {
            public Finished(DateTime timestamp, string computationId, RunSessionStateModel state)
                : base(timestamp, computationId)
            {
                // Null throws, so a Finished event carries the state the session ended in.
                this.State = state ?? throw new ArgumentNullException(nameof(state));
            }

            public RunSessionStateModel State { get; } = new RunSessionStateModel.NeverStarted();
        }
    }

    /// <summary>
    /// Optional inputs use FSharpOption, whose None value is null when seen from C#, so an absent
    /// ticket, stream link or record set shows up as null. Only the repository token, result output
    /// and invocator details are checked for null.
    /// </summary>
    public class RunSessionOptions
    {
        public RunSessionOptions(string spaceName, bool disableProgramsExecution, RunSessionTimeLimit timeLimit,
            DiagnosticLog diagnosticLogConfiguration, FSharpOption<string> initiatorWindowsIdentity,
            RunSessionExpectedResult expectedResultType, RepositoryCachingDetails repositoryToken,
            bool allowUnsignedProjects, StartupModule startupModule, FSharpOption<string> inputDatasetTicket,
            FSharpOption<InputDataStreamLink> inputDataStreamLink,
            FSharpOption<RunSessionInputDataRecordsSet> inputDataRecords,
            RunSessionResultOutput runSessionResultOutput, InvocatorDetails invocatorDetails)
        {
            SpaceName = spaceName;
            DisableProgramsExecution = disableProgramsExecution;
            TimeLimit = timeLimit;
            DiagnosticLogConfiguration = diagnosticLogConfiguration;
            InitiatorWindowsIdentity = initiatorWindowsIdentity;
            ExpectedResultType = expectedResultType;
            RepositoryToken = repositoryToken ?? throw new ArgumentNullException(nameof(repositoryToken));
            AllowUnsignedProjects = allowUnsignedProjects;
            StartupModule = startupModule;
            InputDatasetTicket = inputDatasetTicket;
            this.InputDataStreamLink = inputDataStreamLink;
            InputDataRecords = inputDataRecords;
            RunSessionResultOutput = runSessionResultOutput ?? throw new ArgumentNullException(nameof(runSessionResultOutput));
            InvocatorDetails = invocatorDetails ?? throw new ArgumentNullException(nameof(invocatorDetails));
        }

        public string SpaceName { get; }
        public bool DisableProgramsExecution { get; }
        /// <summary>
        /// AllowUnsignedProjects and PreviewRowsCap are the only members that can change after
        /// construction.
        /// </summary>
        public bool AllowUnsignedProjects { get; set; }
        public StartupModule StartupModule { get; }
        public FSharpOption<string> InputDatasetTicket { get; }
        public FSharpOption<InputDataStreamLink> InputDataStreamLink { get; }
        public FSharpOption<RunSessionInputDataRecordsSet> InputDataRecords { get; }
        public RunSessionResultOutput RunSessionResultOutput { get; }
        public InvocatorDetails InvocatorDetails { get; }
        public RunSessionTimeLimit TimeLimit { get; }
        public DiagnosticLog DiagnosticLogConfiguration { get; }
        public FSharpOption<string> InitiatorWindowsIdentity { get; }
        public RunSessionExpectedResult ExpectedResultType { get; }
        public RepositoryCachingDetails RepositoryToken { get; }
        /// <summary>
        /// The constructor does not set it, so it is null unless a caller assigns a cap.
        /// </summary>
        public int? PreviewRowsCap { get; set; }
    }

    /// <summary>
    /// All five arguments are required, and a null one throws ArgumentNullException naming it; an
    /// empty parameter array is accepted.
    /// </summary>
    public sealed class RunSessionStartRequest
    {
        public RunSessionStartRequest(ProjectReference projectReference, AssignedParameter[] parameters,
            UploadRunSessionContext uploadedFiles, RunSessionOptions options, string computationId)
        {
            this.ProjectReference = projectReference ?? throw new ArgumentNullException(nameof(projectReference));
            Parameters = parameters ?? throw new ArgumentNullException(nameof(parameters));
            Options = options ?? throw new ArgumentNullException(nameof(options));
            UploadedFiles = uploadedFiles ?? throw new ArgumentNullException(nameof(uploadedFiles));
            ComputationId = computationId ?? throw new ArgumentNullException(nameof(computationId));
        }

        public ProjectReference ProjectReference { get; }
        public AssignedParameter[] Parameters { get; }
        public UploadRunSessionContext UploadedFiles { get; }
        public RunSessionOptions Options { get; }
        public string ComputationId { get; }
    }

    public class RunSessionStartResponse
    {
        /// <summary>
        /// The tag is stored as given, null included.
        /// </summary>
        public RunSessionStartResponse(string tag)
        {
            Tag = tag;
        }

        public string Tag { get; }
    }

    /// <summary>
    /// Of these states, only Success and Failure carry data: Success requires a payload, and
    /// Failure holds errors.
    /// </summary>
    public abstract class RunSessionStateModel
    {
        protected RunSessionStateModel()
        {
        }

        public sealed class NeverStarted : RunSessionStateModel
        {
            public NeverStarted()
            {
            }
        }

        public sealed class Running : RunSessionStateModel
        {
            public Running()
            {
            }
        }

        public sealed class Cancelling : RunSessionStateModel
        {
            public Cancelling()
            {
            }
        }

        public sealed class Aborted : RunSessionStateModel
        {
            public Aborted()
            {
            }
        }

        public sealed class Canceled : RunSessionStateModel
        {
            public Canceled()
            {
            }
        }

        public sealed class Success : RunSessionStateModel
        {
            public Success(ComputationResultSuccessPayload payload)
            {
                this.Payload = payload ?? throw new ArgumentNullException(nameof(payload));
            }

            public ComputationResultSuccessPayload Payload { get; }
        }

        public sealed class Failure : RunSessionStateModel
        {
            /// <summary>
            /// The property initializer sets an empty array first, and the constructor replaces it
            /// only for non-null input. So Failure(null) has Errors.Length 0, and Failure(new[] { e
            /// }) has 1.
            /// </summary>
            public Failure(MorphError[] errors)
            {
                if (errors != null) this.Errors = errors;
            }

            public MorphError[] Errors { get; } = new MorphError[0];
        }
    }

    /// <summary>
    /// Why a session failed to start: it was cancelled, or a Failure holding errors.
    /// </summary>
    public abstract class StartFailedReason
    {
        protected StartFailedReason()
        {
        }

        public sealed class Cancelled : StartFailedReason
        {
            public Cancelled()
            {
            }
        }

        public sealed class Failure : StartFailedReason
        {
            public Failure(MorphError[] errors)
            {
                // As with the state Failure, null errors leave the initializer's empty array in
                // place.
                if (errors != null) this.Errors = errors;
            }

            public MorphError[] Errors { get; } = new MorphError[0];
        }
    }
}
