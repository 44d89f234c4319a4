/*
 * System event holding a space name, an IP address, an initiator type and a block duration, for a
 * space locked against password sign-in.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using System;

namespace Morph.Server.FSLogic.Events
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::System.Serializable]
    public class BaseSpaceLockedForPasswordSignInEvent : SystemEventBase
    {
        internal string spaceName;
        internal System.Net.IPAddress ipAddress;
        internal InitiatorType initiatorType;
        internal TimeSpan blockDuration;
    }
}
