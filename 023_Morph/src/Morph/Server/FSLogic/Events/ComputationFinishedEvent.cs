using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Events
{
    /// <summary>
    /// A computation (a task run, a catalog item, an endpoint call ...) has finished: what ran, for whom, in
    /// which space, on which worker, with which parameters and result, and its last statuses and warnings.
    /// The result manager keeps its result under a token; the failed computations manager records failures.
    /// </summary>
    [Serializable]
    public sealed class ComputationFinishedEvent : EventBaseWithContext
    {
        private readonly EventSourceType eventSource;

        public ComputationFinishedEvent(InitiatorContext initiatorContext,
            FSharpOption<ProjectDetails> projectDetails,
            RunSessionSourceType runSessionSource,
            string spaceName,
            RecentStatusItem[] recentStatuses,
            ComputationResult result,
            Morph.Engine.RunSession.AssignedParameter[] parameters,
            DateTime startTimestamp,
            RecentWarningItem[] recentWarnings,
            int totalWarningsCount,
            FSharpOption<WorkerDetails> workerDetails,
            int totalStatusesCount,
            string computationId,
            FSharpOption<string> uploadContextId,
            EventSourceType eventSource)
            : base("computation.finished", "computation.events", initiatorContext)
        {
            ProjectDetails = projectDetails;
            RunSessionSource = runSessionSource;
            SpaceName = spaceName;
            RecentStatuses = recentStatuses;
            Result = result;
            Parameters = parameters;
            StartTimestamp = startTimestamp;
            RecentWarnings = recentWarnings;
            TotalWarningsCount = totalWarningsCount;
            WorkerDetails = workerDetails;
            TotalStatusesCount = totalStatusesCount;
            ComputationId = computationId;
            UploadContextId = uploadContextId;
            this.eventSource = eventSource;
        }

        public FSharpOption<ProjectDetails> ProjectDetails { get; }
        public RunSessionSourceType RunSessionSource { get; }
        public string SpaceName { get; }
        public RecentStatusItem[] RecentStatuses { get; }
        public ComputationResult Result { get; }
        public Morph.Engine.RunSession.AssignedParameter[] Parameters { get; }
        public DateTime StartTimestamp { get; }
        public RecentWarningItem[] RecentWarnings { get; }
        public int TotalWarningsCount { get; }
        public FSharpOption<WorkerDetails> WorkerDetails { get; }
        public int TotalStatusesCount { get; }
        public string ComputationId { get; }
        public FSharpOption<string> UploadContextId { get; }
        public override EventSourceType EventSource => eventSource;

        /// <summary>The task the computation ran for; None for other computations.</summary>
        public FSharpOption<ServerJob> ServerJob { get; private set; } = FSharpOption<ServerJob>.None;

        public void SetServerJob(FSharpOption<ServerJob> serverJob)
        {
            ServerJob = serverJob ?? FSharpOption<ServerJob>.None;
        }
    }
}
