/*
 * Sealed event for a task-bound trigger that failed, holding the trigger data model, the task's
 * Guid, an error text and the TriggerSourceConfiguration of its source.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Models.Triggers;
using System;

namespace Morph.Server.FSLogic.Events
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.Sealed]
    public sealed partial class TaskBoundTriggerFailedEvent : TaskBoundTriggerEventBase
    {
        internal TriggerDataModel triggerDataModel;
        internal Guid taskId;
        internal string error;
        internal TriggerSourceConfiguration configuration;
    }
}
