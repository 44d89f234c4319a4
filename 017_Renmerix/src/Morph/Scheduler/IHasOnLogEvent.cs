/*
 * Lets a type expose an event that carries LogDataEventArgs to subscribers, using the standard
 * EventHandler pattern.
 */
using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Linq;

namespace Morph.Scheduler
{
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public interface IHasOnLogEvent
    {
        event EventHandler<LogDataEventArgs> OnLogDataEvent;
    }
}
