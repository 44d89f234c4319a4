/*
 * Defines the service that keeps failed computations per space for web-client notifications,
 * together with the event-argument types it raises. Process receives finished-computation events
 * and GetBySpace reads the current failures. The dismiss methods remove failures by computation
 * id, by task, by task and initiator, or for a whole space. Changes are announced through three
 * events: one carries a single new failure, one the id of a removed failure, and one the whole
 * current array.
 */
using System;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Models;
using Microsoft.FSharp.Core;

namespace Morph.Server.BusinessLogic.Services
{
    public class FailedComputationAppearedEventArgs : EventArgs
    {
        public FailedComputationAppearedEventArgs(FailedComputation failedComputation)
        {
            FailedComputation = failedComputation;
        }

        public FailedComputation FailedComputation { get; }
    }

    public class FailedComputationDisappearedEventArgs : EventArgs
    {
        public FailedComputationDisappearedEventArgs(string latestComputationId)
        {
            LatestComputationId = latestComputationId;
        }

        /// <summary>
        /// Only the computation id is carried, not the removed FailedComputation object.
        /// </summary>
        public string LatestComputationId { get; }
    }

    public class FailedComputationsCollectionChangedEventArgs : EventArgs
    {
        public FailedComputationsCollectionChangedEventArgs(FailedComputation[] failedComputations)
        {
            FailedComputations = failedComputations;
        }

        public FailedComputation[] FailedComputations { get; }
    }


    /// <summary>
    /// Handles the logic around showing failed results in nofitication in web clients
    /// </summary>
    public interface IFailedComputationsManager
    {
        /// <summary>
        /// The user filter is an F# option rather than a nullable string, so absence is expressed
        /// as None.
        /// </summary>
        FailedComputation[] GetBySpace(string spaceName,
                                       FSharpOption<string> adUserFilter);

        void Process(ComputationFinishedEvent computationFinishedEvent);

        void DismissByComputationId(string spaceName,
                                    string computationId);
        
        void DismissByTask(string spaceName,
                           Guid taskId);

        void DismissByTaskWithInitiator(string spaceName,
                                        Guid taskId,
                                        InitiatorContext initiatorContext);        

        void DismissAllSpace(string spaceName);

        event EventHandler<FailedComputationAppearedEventArgs> FailedComputationAppeared;
        event EventHandler<FailedComputationDisappearedEventArgs> FailedComputationDisappeared;
        event EventHandler<FailedComputationsCollectionChangedEventArgs> FailedComputationsCollectionChanged;
    }
}
