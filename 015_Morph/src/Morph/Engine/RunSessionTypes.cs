using System;
using System.Collections;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;

namespace Morph.Engine
{
    /// <summary>
    /// How the actions of a run are started: one run of the whole model, or the desktop's automatic
    /// run as the project is edited.
    /// </summary>
    [Serializable]
    public sealed class ExecutionMode : IEquatable<ExecutionMode>, IStructuralEquatable
    {
        public static class Tags
        {
            public const int Normal = 0;
            public const int AutoRun = 1;
        }

        internal readonly int _tag;

        internal ExecutionMode(int tag)
        {
            _tag = tag;
        }

        public int Tag => _tag;

        public static ExecutionMode Normal { get; } = new ExecutionMode(Tags.Normal);

        public static ExecutionMode AutoRun { get; } = new ExecutionMode(Tags.AutoRun);

        public bool IsNormal => _tag == Tags.Normal;

        public bool IsAutoRun => _tag == Tags.AutoRun;

        public bool Equals(ExecutionMode obj) => obj != null && _tag == obj._tag;

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as ExecutionMode);

        public override bool Equals(object obj) => Equals(obj as ExecutionMode);

        public int GetHashCode(IEqualityComparer comp) => _tag;

        public override int GetHashCode() => _tag;

        public override string ToString() => IsAutoRun ? "AutoRun" : "Normal";
    }

    /// <summary>
    /// Which datasets a run keeps after the actions that made them: none, or only the last one.
    /// The tags are the ones ActionRunner.CheckOutputInvalidation reads: tag 0 invalidates nothing,
    /// tag 1 keeps the last output of each table, tag 2 keeps none but the run's target table.
    /// </summary>
    [Serializable]
    public sealed class DatasetCacheMode : IEquatable<DatasetCacheMode>, IStructuralEquatable
    {
        public static class Tags
        {
            public const int NoCache = 2;
            public const int OnlyLast = 1;
        }

        internal readonly int _tag;

        internal DatasetCacheMode(int tag)
        {
            _tag = tag;
        }

        public int Tag => _tag;

        public static DatasetCacheMode NoCache { get; } = new DatasetCacheMode(Tags.NoCache);

        public static DatasetCacheMode OnlyLast { get; } = new DatasetCacheMode(Tags.OnlyLast);

        public bool IsNoCache => _tag == Tags.NoCache;

        public bool IsOnlyLast => _tag == Tags.OnlyLast;

        public bool Equals(DatasetCacheMode obj) => obj != null && _tag == obj._tag;

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as DatasetCacheMode);

        public override bool Equals(object obj) => Equals(obj as DatasetCacheMode);

        public int GetHashCode(IEqualityComparer comp) => _tag;

        public override int GetHashCode() => _tag;

        public override string ToString() => IsOnlyLast ? "OnlyLast" : "NoCache";
    }

    /// <summary>
    /// The time a run may take: no limit, or a duration after which the run is cancelled, or after
    /// which it fails.
    /// </summary>
    [Serializable]
    public abstract class RunSessionTimeLimit : IEquatable<RunSessionTimeLimit>, IStructuralEquatable
    {
        public static class Tags
        {
            public const int NoLimit = 0;
            public const int CancelAfter = 1;
            public const int FailAfter = 2;
        }

        internal RunSessionTimeLimit()
        {
        }

        public abstract int Tag { get; }

        public static RunSessionTimeLimit NoLimit { get; } = new _NoLimit();

        public static RunSessionTimeLimit NewCancelAfter(TimeSpan item) => new CancelAfter(item);

        public static RunSessionTimeLimit NewFailAfter(TimeSpan item) => new FailAfter(item);

        public bool IsNoLimit => Tag == Tags.NoLimit;

        public bool IsCancelAfter => Tag == Tags.CancelAfter;

        public bool IsFailAfter => Tag == Tags.FailAfter;

        [Serializable]
        internal sealed class _NoLimit : RunSessionTimeLimit
        {
            public override int Tag => Tags.NoLimit;
        }

        [Serializable]
        public sealed class CancelAfter : RunSessionTimeLimit
        {
            internal readonly TimeSpan item;

            internal CancelAfter(TimeSpan item)
            {
                this.item = item;
            }

            public override int Tag => Tags.CancelAfter;

            public TimeSpan Item => item;
        }

        [Serializable]
        public sealed class FailAfter : RunSessionTimeLimit
        {
            internal readonly TimeSpan item;

            internal FailAfter(TimeSpan item)
            {
                this.item = item;
            }

            public override int Tag => Tags.FailAfter;

            public TimeSpan Item => item;
        }

        internal TimeSpan Duration => this is CancelAfter c ? c.item : this is FailAfter f ? f.item : TimeSpan.Zero;

        public bool Equals(RunSessionTimeLimit obj) => obj != null && Tag == obj.Tag && Duration == obj.Duration;

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as RunSessionTimeLimit);

        public override bool Equals(object obj) => Equals(obj as RunSessionTimeLimit);

        public int GetHashCode(IEqualityComparer comp) => GetHashCode();

        public override int GetHashCode() => IsNoLimit ? 0 : -1640531527 + (Duration.GetHashCode() + ((Tag << 6) + (Tag >> 2)));

        public override string ToString() => IsNoLimit ? "NoLimit" : (IsCancelAfter ? "CancelAfter " : "FailAfter ") + Duration;
    }
}

namespace Morph.Engine.RunSession
{
    /// <summary>
    /// A value given to a parameter of the run's module from outside the project (command line,
    /// server task, API call).
    /// </summary>
    [Serializable]
    public sealed class AssignedParameter : IEquatable<AssignedParameter>, IStructuralEquatable
    {
        internal readonly string name;
        internal readonly string value;

        public AssignedParameter(string name, string value)
        {
            this.name = name;
            this.value = value;
        }

        public string Name => name;

        public string Value => value;

        public bool Equals(AssignedParameter obj) => obj != null && string.Equals(name, obj.name) && string.Equals(value, obj.value);

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as AssignedParameter);

        public override bool Equals(object obj) => Equals(obj as AssignedParameter);

        public int GetHashCode(IEqualityComparer comp) => GetHashCode();

        public override int GetHashCode() => -1640531527 + ((value?.GetHashCode() ?? 0) + (((name?.GetHashCode() ?? 0) << 6) + ((name?.GetHashCode() ?? 0) >> 2)));

        public override string ToString() => name + " = " + value;
    }
}
