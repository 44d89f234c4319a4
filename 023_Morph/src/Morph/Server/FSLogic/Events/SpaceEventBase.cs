/*
 * Abstract system event tied to a space by name: the protected constructor stores the name, the
 * parameterless one leaves it null, and SpaceName reads it back.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using System;

namespace Morph.Server.FSLogic.Events
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.AbstractClass]
    public abstract partial class SpaceEventBase : SystemEventBase
    {
        internal string spaceName;

        protected SpaceEventBase()
        {
        }

        protected SpaceEventBase(string spaceName)
        {
            this.spaceName = spaceName;
        }

        public string SpaceName => this.spaceName;
    }
}
