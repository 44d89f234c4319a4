/*
 * Defines the abstract base for schedules, where each subclass supplies a name, a description, an
 * XML form of itself and a typed copy through Clone. Each subclass also supplies the rule that
 * maps the current date and time to the next ScheduledTime a task should run at. A delegate for
 * job collection change notifications is declared alongside the base.
 */
using System;
using System.Xml.Linq;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using FSHandler = Microsoft.FSharp.Control.FSharpHandler<System.Collections.Specialized.NotifyCollectionChangedEventArgs>;
using EHandler = System.EventHandler<System.Collections.Specialized.NotifyCollectionChangedEventArgs>;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;

namespace Morph.Scheduler
{
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    [Serializable]
    public delegate void JobCollectionChangedHandler(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e);

    [CompilationMapping(SourceConstructFlags.ObjectType)]
    [Serializable]
    [AbstractClass]
    public abstract partial class ScheduleBase : ICloneable
    {
        public abstract string Name { get; }
        public abstract string Description { get; }

        /// <summary>
        /// The date and returns the next ScheduledTime the task should be run at 
        /// </summary>
        public abstract ScheduledTime NextScheduledTime(DateTime nowDateTime);

        public abstract XElement XmlSerialize();

        /// <summary>
        /// Returns ScheduleBase instead of object, so callers get a typed copy without casting.
        /// </summary>
        public abstract ScheduleBase Clone();
    }
}
