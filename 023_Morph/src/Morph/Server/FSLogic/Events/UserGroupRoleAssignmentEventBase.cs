/*
 * Abstract base for user group role assignment events, holding the group id and a space name;
 * subclasses must still supply EventSource.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using System;

namespace Morph.Server.FSLogic.Events
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.AbstractClass]
    public abstract class UserGroupRoleAssignmentEventBase : EventBaseWithContext
    {
        internal UserGroupId userGroupId;
        internal string spaceName;
    }
}
