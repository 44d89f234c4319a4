/*
 * Carries the data for a scheduled job start event: the space name, the ScheduledStartEventSource
 * and the job, with only the job exposed publicly.
 */
using System;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Morph.Scheduler
{
    [Serializable,CompilationMapping(SourceConstructFlags.ObjectType)]
    public class ScheduledStartEventArgs<TJob>  { 
        internal string spaceName; internal ScheduledStartEventSource source; internal TJob job; 

        /// <summary>
        /// Stores the three arguments as given, without null checks.
        /// </summary>
        public ScheduledStartEventArgs(string spaceName, ScheduledStartEventSource source, TJob job)
        {
            this.spaceName = spaceName; this.source = source; this.job = job;
        }

        /// <summary>
        /// The job whose start the scheduler raises.
        /// </summary>
        public TJob SchedulableItem => job;
    }
}
