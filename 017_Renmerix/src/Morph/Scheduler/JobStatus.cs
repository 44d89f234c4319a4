using System;
using Microsoft.FSharp.Core;

namespace Morph.Scheduler
{
    /// <summary>
    /// The state of a job as the user sees it (an F# union without fields: one instance per case).
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class JobStatus : IEquatable<JobStatus>
    {
        public static class Tags
        {
            public const int Idle = 0;
            public const int Scheduled = 1;
            public const int Running = 2;
            public const int Stopping = 3;
            public const int Disabled = 4;
            public const int Failed = 5;
        }

        private static readonly string[] names = { "Idle", "Scheduled", "Running", "Stopping", "Disabled", "Failed" };

        private JobStatus(int tag)
        {
            Tag = tag;
        }

        public int Tag { get; }

        public static JobStatus Idle { get; } = new JobStatus(Tags.Idle);
        public static JobStatus Scheduled { get; } = new JobStatus(Tags.Scheduled);
        public static JobStatus Running { get; } = new JobStatus(Tags.Running);
        public static JobStatus Stopping { get; } = new JobStatus(Tags.Stopping);
        public static JobStatus Disabled { get; } = new JobStatus(Tags.Disabled);
        public static JobStatus Failed { get; } = new JobStatus(Tags.Failed);

        public bool IsIdle => Tag == Tags.Idle;
        public bool IsScheduled => Tag == Tags.Scheduled;
        public bool IsRunning => Tag == Tags.Running;
        public bool IsStopping => Tag == Tags.Stopping;
        public bool IsDisabled => Tag == Tags.Disabled;
        public bool IsFailed => Tag == Tags.Failed;

        public bool Equals(JobStatus other) => other is not null && other.Tag == Tag;
        public override bool Equals(object obj) => obj is JobStatus other && Equals(other);
        public override int GetHashCode() => Tag;
        public override string ToString() => names[Tag];
    }

    /// <summary>
    /// When a job runs next: never, or at a time (an F# union: Never | Time of DateTime).
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class ScheduledTime : IEquatable<ScheduledTime>, IComparable<ScheduledTime>
    {
        public static class Tags
        {
            public const int Never = 0;
            public const int Time = 1;
        }

        private ScheduledTime() { }

        public abstract int Tag { get; }
        public bool IsNever => Tag == Tags.Never;
        public bool IsTime => Tag == Tags.Time;

        public static ScheduledTime Never { get; } = new _Never();
        public static ScheduledTime NewTime(DateTime item) => new Time(item);

        [Serializable]
        public sealed class _Never : ScheduledTime
        {
            internal _Never() { }
            public override int Tag => Tags.Never;
        }

        [Serializable]
        public sealed class Time : ScheduledTime
        {
            internal readonly DateTime item;
            internal Time(DateTime item) { this.item = item; }
            public override int Tag => Tags.Time;
            public DateTime Item => item;
        }

        public bool Equals(ScheduledTime other)
            => other is not null && other.Tag == Tag && (!(this is Time t) || t.item == ((Time)other).item);
        public override bool Equals(object obj) => obj is ScheduledTime other && Equals(other);
        public override int GetHashCode() => this is Time t ? t.item.GetHashCode() : 0;

        /// <summary>
        /// Never sorts before any time, as F# compares union cases by their order.
        /// </summary>
        public int CompareTo(ScheduledTime other)
        {
            if (other is null) return 1;
            if (Tag != other.Tag) return Tag.CompareTo(other.Tag);
            return this is Time t ? t.item.CompareTo(((Time)other).item) : 0;
        }

        public override string ToString() => this is Time t ? $"Time {t.item:yyyy-MM-dd HH:mm:ss}" : "Never";
    }
}
