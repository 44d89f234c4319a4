using System;

namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// A web task execution as the gateway keeps it: the execution it refers to and the web user who
    /// submitted it (the sync client reads it back, the executions service adds it as pending).
    /// </summary>
    [Serializable]
    public class GatewayWebTaskExecution
    {
        // ReSharper disable InconsistentNaming
        internal GatewayWebTaskExecutionFqn refersTo;

        internal GatewayUserIdentity gatewayUserIdentity;
        // ReSharper restore InconsistentNaming

        public GatewayWebTaskExecution(GatewayWebTaskExecutionFqn refersTo, GatewayUserIdentity gatewayUserIdentity)
        {
            this.refersTo = refersTo;
            this.gatewayUserIdentity = gatewayUserIdentity;
        }
    }
}
