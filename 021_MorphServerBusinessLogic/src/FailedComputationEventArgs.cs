/*
 * Event payloads raised by FailedComputationsManager: a single new failure when it appears, and an
 * array of failures when they are removed.
 */
using Morph.Server.BusinessLogic.Model;
using System;

namespace Morph.Server.BusinessLogic
{
    public class FailedComputationAppearedEventArgs : EventArgs
    {
        public FailedComputation FailedComputation { get; }

        public FailedComputationAppearedEventArgs(FailedComputation failedComputation)
        {
            FailedComputation = failedComputation;
        }
    }

    public class FailedComputationDisappearedEventArgs : EventArgs
    {
        /// <summary>
        /// Usually holds one item, but DismissByTask can pass an empty array when another thread
        /// already removed the entry.
        /// </summary>
        public FailedComputation[] FailedComputations { get; }

        public FailedComputationDisappearedEventArgs(FailedComputation[] failedComputations)
        {
            FailedComputations = failedComputations;
        }
    }
}
