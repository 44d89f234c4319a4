using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.Shortcuts;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.FSLogic.Services;
using Morph.Server.FSLogic.Utils.Common;

namespace Morph.Server.FSLogic.Models.WebHookGateway
{
    /// <summary>
    /// Local runtime representation of a particular Web Task execution that consists of at least one HTTP request done to Morph. May
    /// not be persisted anywhere.
    /// </summary>
    [Serializable]
    public class WebTaskExecution
    {
        // ReSharper disable InconsistentNaming
        internal string webTaskName;
        
        /// <summary>
        /// This is None when no web task exists under webTaskName.
        /// </summary>
        internal FSharpOption<WebTaskEntity> webTask;
        
        internal GatewayUserIdentity gatewayUserIdentity;
        
        internal GatewayWebTaskExecutionFqn fqn;

        /// <summary>
        /// This is the local id of the execution, kept apart from the gateway fqn.
        /// </summary>
        internal WebTaskExecutionId executionId;

        internal DateTime creationDate;

        /// <summary>
        /// Underscored fields hold the changing state of an execution that is running.
        /// </summary>
        internal WebTaskExecutionState _webTaskExecutionState;

        /// <summary>
        /// This is human-readable status text that goes with the execution state.
        /// </summary>
        internal string _statusText;
        // ReSharper restore InconsistentNaming

        public string WebTaskName => webTaskName;
        public FSharpOption<WebTaskEntity> WebTask => webTask;
        public GatewayUserIdentity GatewayUserIdentity => gatewayUserIdentity;
        public WebTaskExecutionId ExecutionId => executionId;
        public DateTime CreationDate => creationDate;
        public WebTaskExecutionState State => _webTaskExecutionState;
        public string StatusText => _statusText;
    }
}
