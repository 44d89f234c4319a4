/*
 * Pairs a task's initiator context with its scope in a serializable object, whose internal fields
 * are read through getter-only properties named after their types.
 */
using System;

namespace Morph.Server.FSLogic.Models
{
    [Serializable]
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class TaskSecurityContext
    {
        internal InitiatorContext initiator;

        internal Scope scope;

        public InitiatorContext InitiatorContext
        {
            get
            {
                return this.initiator;
            }
        }

        public Scope Scope
        {
            get
            {
                return this.scope;
            }
        }
    }
}
