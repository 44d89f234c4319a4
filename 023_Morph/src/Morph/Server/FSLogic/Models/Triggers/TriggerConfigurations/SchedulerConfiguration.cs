using System;
using Microsoft.FSharp.Core;
using Morph.Scheduler;

namespace Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations
{
    /// <summary>
    /// A trigger that starts its task on a schedule.
    /// </summary>
    [Serializable]
    public sealed class SchedulerConfiguration : TriggerSourceConfiguration
    {
        public SchedulerConfiguration(CompositeTriggerSourceId id, TriggerSwitch @switch, FSharpOption<string> notes, ScheduleBase schedule,
            DocumentVersion documentVersion)
        {
            this.id = id;
            this.Switch = @switch;
            this.notes = notes;
            this.Schedule = schedule;
            this.documentVersion = documentVersion;
        }

        public TriggerSwitch Switch { get; }

        public ScheduleBase Schedule { get; }

        /// <summary>
        /// The schedule in words.
        /// </summary>
        public string Description => this.Schedule.Description;
    }
}
