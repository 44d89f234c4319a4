/*
 * Event-bus handler for awaitable commands that lists six web-space ACL request types it accepts:
 * add and update by email, and batch delete, upsert, suspend and activate.
 */
using System;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.FSLogic.WebHooks.Interfaces;

namespace Morph.Server.FSLogic.EventBusHandlers
{
    [Serializable]
    public class WebSpaceUsersManagementAwaitableHandler : ValdelioEventHandlerBaseF<AwaitableCommandBase>
    {
        /// <summary>
        /// Not assigned in this class; being internal, it can be set by other code in the same
        /// assembly.
        /// </summary>
        internal IWebSpaceAclCommandHandler webSpaceAclCommandHandler;

        /// <summary>
        /// A new array is built on each read, so a caller that changes the returned array doesn't
        /// change what later reads report.
        /// </summary>
        public override Type[] KnownMessageTypes =>
            new Type[]
            {
                typeof(AddWebSpaceAclEmailAwaitableRequest),
                typeof(UpdateWebSpaceAclEmailAwaitableRequest),
                typeof(BatchDeleteWebSpaceAclAwaitableRequest),
                typeof(BatchUpsertWebSpaceAclEmailAwaitableRequest),
                typeof(BatchSuspendWebSpaceAclAwaitableRequest),
                typeof(BatchActivateWebSpaceAclAwaitableRequest)
            };
    }
}
