using System;

namespace Morph.Server.FSLogic.Events
{
    public sealed partial class WorkerDetails
    {
        /// <summary>
        /// The worker a computation ran on: its run-as account (worker configuration) id and its label,
        /// in the order the computations pass them.
        /// </summary>
        public WorkerDetails(Guid workerConfigurationId, string workerLabel)
        {
            this.workerConfigurationId = workerConfigurationId;
            this.workerLabel = workerLabel;
        }

        public Guid WorkerGuid => this.workerConfigurationId;
    }
}
