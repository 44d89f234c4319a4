/*
 * Agent workload event that carries the AgentWorkloadTriggeredRule it reports in the internal
 * released field, next to whatever AgentWorkloadEventBase holds.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
namespace Morph.Server.FSLogic.Events

{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::System.Serializable]
    public partial class AgentWorkloadRuleReleasedEvent : AgentWorkloadEventBase
    {
        internal AgentWorkloadTriggeredRule released;
    }
}
