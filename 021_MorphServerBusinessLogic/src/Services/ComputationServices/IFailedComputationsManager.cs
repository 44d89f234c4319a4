using System;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.ComputationServices
{
    /// <summary>
    /// Contract of in-memory manager of recent failed computations
    /// </summary>
    public interface IFailedComputationsManager
    {
        /// <summary>
        /// Get failed computations ordered by the last update date (the most recent are on the top)
        /// </summary>
        FailedComputation[] GetBySpace(string spaceName, Microsoft.FSharp.Core.FSharpOption<UserId> userFilter);

        /// <summary>
        /// Process
        /// </summary>
        void Process(ComputationFinishedEvent computationFinishedEvent);

        /// <summary>
        /// Dismiss a failed computation by its ID
        /// </summary>
        void DismissByComputationId(string spaceName, string computationId);
        /// <summary>
        /// Dissmiss all failed computations by task id
        /// </summary>
        void DismissByTask(string spaceName, Guid taskId);
        /// <summary>
        /// Dissmiss all failed computations by task id with a notification of the change
        /// </summary>
        void DismissByTaskWithInitiator(string spaceName, Guid taskId, InitiatorContext initiatorContext);
        /// <summary>
        /// Dissmiss all failed computations in space
        /// </summary>
        void DismissAllSpace(string spaceName);

        /// <summary>
        /// A failed computation loaded to memory one instance per workflow
        /// </summary>
        event EventHandler<FailedComputationAppearedEventArgs> FailedComputationAppeared;
        /// <summary>
        /// A failed computation has been dismissed and one instance per workflow has been removed
        /// </summary>
        event EventHandler<FailedComputationDisappearedEventArgs> FailedComputationDisappeared;
    }
}
