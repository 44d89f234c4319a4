using System;
using Microsoft.FSharp.Core;
using Morph.Engine.RunSession;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Events
{
    /// <summary>
    /// A computation (a run of a task, a project or an upload) ended with its result: what it ran, where,
    /// from when, the last statuses and warnings it reported and the worker it ran on. The result managers,
    /// the failed computations list and the upload orchestrator take it. The computation's source type is
    /// given as RunSessionSourceType and read as RunSessionSource.
    /// </summary>
    [Serializable]
    public sealed class ComputationFinishedEvent : EventBaseWithInitiator, IHasProjectDetails
    {
        public ComputationFinishedEvent(InitiatorContext initiatorContext, FSharpOption<ProjectDetails> projectDetails,
            RunSessionSourceType runSessionSourceType, string spaceName, RecentStatusItem[] recentStatuses, ComputationResult result,
            AssignedParameter[] parameters, DateTime startTimestamp, RecentWarningItem[] recentWarnings, int totalWarningsCount,
            FSharpOption<WorkerDetails> workerDetails, int totalStatusesCount, string computationId,
            FSharpOption<string> uploadContextId = null, EventSourceType eventSource = null)
            : base(initiatorContext)
        {
            this.ProjectDetails = projectDetails;
            this.RunSessionSource = runSessionSourceType;
            this.SpaceName = spaceName;
            this.RecentStatuses = recentStatuses;
            this.Result = result;
            this.Parameters = parameters;
            this.StartTimestamp = startTimestamp;
            this.RecentWarnings = recentWarnings;
            this.TotalWarningsCount = totalWarningsCount;
            this.WorkerDetails = workerDetails;
            this.TotalStatusesCount = totalStatusesCount;
            this.ComputationId = computationId;
            this.UploadContextId = uploadContextId;
            this.EventSource = eventSource ?? EventSourceType.SystemDefault();
        }

        public FSharpOption<ProjectDetails> ProjectDetails { get; }

        public RunSessionSourceType RunSessionSource { get; }

        public string SpaceName { get; }

        public RecentStatusItem[] RecentStatuses { get; }

        public ComputationResult Result { get; }

        public AssignedParameter[] Parameters { get; }

        public DateTime StartTimestamp { get; }

        public RecentWarningItem[] RecentWarnings { get; }

        public int TotalWarningsCount { get; }

        public FSharpOption<WorkerDetails> WorkerDetails { get; }

        public int TotalStatusesCount { get; }

        public string ComputationId { get; }

        /// <summary>None when the computation ran no upload.</summary>
        public FSharpOption<string> UploadContextId { get; }

        public EventSourceType EventSource { get; }

        /// <summary>The task the computation ran, where it ran one (set after the event is built).</summary>
        public FSharpOption<ServerJob> ServerJob { get; private set; } = FSharpOption<ServerJob>.None;

        public void SetServerJob(FSharpOption<ServerJob> serverJob)
        {
            this.ServerJob = serverJob;
        }
    }
}
